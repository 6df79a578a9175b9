/*
 * Holds one activity's score record in JSON form: attempt and id as 64-bit numbers, name, type,
 * status and content as text, an order position and an optional score. JsonFx and Newtonsoft
 * attributes name the same key for each property, and every property just passes through to its
 * private field.
 */
using Pathfinding.Serialization.JsonFx;
using Newtonsoft.Json;

namespace Moodle
{
    public class VActivitiesScoreJSON
    {
        private long _attempt;
        private long _id;
        private string _name;
        private string _type;
        private int _order;
        private string _status;
        private string _content;
        /// <summary>
        /// Nullable, so a missing or null score stays null and can be told apart from a real score
        /// of 0.
        /// </summary>
        private int? _score;

        [JsonProperty("attempt")]
        [JsonName("attempt")]
        public long attempt
        {
            get { return _attempt; }
            set { _attempt = value; }
        }

        [JsonName("id")]
        [JsonProperty("id")]
        public long id
        {
            get { return _id; }
            set { _id = value; }
        }

        
        [JsonProperty("name")]
        [JsonName("name")]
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

        /// <summary>
        /// A plain int, so an absent key leaves 0, which looks the same as an explicit 0.
        /// </summary>
        [JsonProperty("order")]
        [JsonName("order")]
        public int order
        {
            get { return _order; }
            set { _order = value; }
        }

        [JsonName("status")]
        [JsonProperty("status")]
        public string status
        {
            get { return _status; }
            set { _status = value; }
        }

        [JsonName("content")]
        [JsonProperty("content")]
        public string content
        {
            get { return _content; }
            set { _content = value; }
        }

        [JsonName("score")]
        [JsonProperty("score")]
        public int? score
        {
            get { return _score; }
            set { _score = value; }
        }

    }
}
