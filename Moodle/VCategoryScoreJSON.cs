/*
 * Pairs a course IDNumber with a parameters string for JSON, both plain text passed through to
 * private fields.
 */
using Pathfinding.Serialization.JsonFx;
using Newtonsoft.Json;

namespace Moodle
{
    public class VCategoryScoreJSON
    {
        private string _courseidnumber;
        private string _parameters;

        [JsonName("courseidnumber")]
        [JsonProperty("courseidnumber")]
        public string courseidnumber
        {
            get { return _courseidnumber; }
            set { _courseidnumber = value; }
        }

        /// <summary>
        /// params is a C# keyword, so the property is named parameters and mapped to that key.
        /// </summary>
        [JsonName("params")]
        [JsonProperty("params")]
        public string parameters
        {
            get { return _parameters; }
            set { _parameters = value; }
        }

    }
}
