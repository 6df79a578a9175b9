/*
 * Describes one SCO entry for JSON: a text idnumber alongside a numeric id, a name, a type, and
 * two free-text fields read from the keys params and props. Properties only pass values to and
 * from private fields, with both JsonFx and Newtonsoft attributes naming each key.
 */
using Pathfinding.Serialization.JsonFx;
using Newtonsoft.Json;

namespace Moodle
{
    public class VSCOJSON
    {
        private string _idnumber;
        /// <summary>
        /// A 64-bit id kept apart from the text idnumber; the two are separate keys and neither is
        /// derived from the other here.
        /// </summary>
        private long _id;
        private string _name;
        private string _type;
        private string _parameters;
        private string _properties;

        [JsonProperty("idnumber")]
        [JsonName("idnumber")]
        public string idnumber
        {
            get { return _idnumber; }
            set { _idnumber = value; }
        }

        [JsonProperty("id")]
        [JsonName("id")]
        public long id
        {
            get { return _id; }
            set { _id = value; }
        }

        [JsonName("name")]
        [JsonProperty("name")]
        public string name
        {
            get { return _name; }
            set { _name = value; }
        }

        [JsonName("type")]
        [JsonProperty("type")]
        public string type
        {
            get { return _type; }
            set { _type = value; }
        }

        [JsonProperty("params")]
        [JsonName("params")]
        public string parameters
        {
            get { return _parameters; }
            set { _parameters = value; }
        }

        [JsonName("props")]
        [JsonProperty("props")]
        public string properties
        {
            get { return _properties; }
            set { _properties = value; }
        }

    }
    
}
