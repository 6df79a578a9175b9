/*
 * Maps one cohort list entry to JSON: an id and a title, both kept as strings and passed straight
 * through to private fields.
 */
using Pathfinding.Serialization.JsonFx;
using Newtonsoft.Json;

namespace Moodle
{
    public class VCohortListJSON
    {
        private string _id;
        private string _title;

        [JsonName("id")]
        [JsonProperty("id")]
        public string id
        {
            get { return _id; }
            set { _id = value; }
        }

        [JsonName("title")]
        [JsonProperty("title")]
        public string title
        {
            get { return _title; }
            set { _title = value; }
        }

    }
}
