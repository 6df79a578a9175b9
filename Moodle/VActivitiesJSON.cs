/*
 * Holds a course's activity settings for JSON exchange: a scoring-model string, a list of VSCOJSON
 * entries, a mode, a maximum attempts value and a skin. Each property has a JsonFx key and a
 * Newtonsoft key with the same name, so both serializers agree, and each property simply reads or
 * writes its private field.
 */
using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;
using Newtonsoft.Json;

namespace Moodle
{
    public class VActivitiesJSON
    {
        private string _ss_model;
        private List<VSCOJSON> _scos;
        private string _mode;
        private string _max_attempts;
        private string _skin;

        [JsonProperty("ss_model")]
        [JsonName("ss_model")]
        public string ss_model
        {
            get { return _ss_model; }
            set { _ss_model = value; }
        }

        [JsonProperty("scos")]
        [JsonName("scos")]
        public List<VSCOJSON> scos
        {
            get { return _scos; }
            set { _scos = value; }
        }

        [JsonName("mode")]
        [JsonProperty("mode")]
        public string mode
        {
            get { return _mode; }
            set { _mode = value; }
        }

        /// <summary>
        /// Kept as text rather than a number, so any numeric use must parse it first.
        /// </summary>
        [JsonName("max_attempts")]
        [JsonProperty("max_attempts")]
        public string max_attempts
        {
            get { return _max_attempts; }
            set { _max_attempts = value; }
        }

        [JsonName("skin")]
        [JsonProperty("skin")]
        public string skin
        {
            get { return _skin; }
            set { _skin = value; }
        }

    }
}
