/*
 * Carries one course's data as read from or written to JSON, with every value, including flags,
 * times and scores, held as a string. Each property has matching JsonFx and Newtonsoft keys and
 * only reads or writes its private field. Where a property name differs from its key, the
 * attribute decides the key.
 */
using Pathfinding.Serialization.JsonFx;
using Newtonsoft.Json;

namespace Moodle
{
    public class VCourseJSON
    {
        private string _categoryidnumber;
        private string _name;
        /// <summary>
        /// Backs the idNumber property, whose JSON key is id.
        /// </summary>
        private string _id;
        private string _content;
        private string _shortdesc;
        private string _description;
        private string _enrol;
        /// <summary>
        /// Backs the cohorts property, whose JSON key is cohorts.
        /// </summary>
        private string _cohort;
        private string _executiontype;
        private string _curriculumtype;
        private string _mode;
        private string _isfavorite;
        private string _parameters;
        private string _lastused;

        /// <summary>
        /// Backs scores; whatever the key holds is kept as one string and is not parsed here.
        /// </summary>
        private string _scores;

        [JsonProperty("categoryidnumber")]
        [JsonName("categoryidnumber")]
        public string categoryidnumber
        {
            get { return _categoryidnumber; }
            set { _categoryidnumber = value; }
        }

        [JsonName("name")]
        [JsonProperty("name")]
        public string name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Named idNumber in code but read from and written to the key id, so renaming the property
        /// changes nothing in the JSON, while changing the attribute does.
        /// </summary>
        [JsonName("id")]
        [JsonProperty("id")]
        public string idNumber
        {
            get { return _id; }
            set { _id = value; }
        }

        [JsonName("content")]
        [JsonProperty("content")]
        public string content
        {
            get { return _content; }
            set { _content = value; }
        }

        [JsonProperty("shortdesc")]
        [JsonName("shortdesc")]
        public string shortdesc
        {
            get { return _shortdesc; }
            set { _shortdesc = value; }
        }

        [JsonName("description")]
        [JsonProperty("description")]
        public string description
        {
            get { return _description; }
            set { _description = value; }
        }

        [JsonProperty("enrol")]
        [JsonName("enrol")]
        public string enrol
        {
            get { return _enrol; }
            set { _enrol = value; }
        }

        /// <summary>
        /// The key is plural while the backing field _cohort is singular; the value is a single
        /// string, not a list.
        /// </summary>
        [JsonProperty("cohorts")]
        [JsonName("cohorts")]
        public string cohorts
        {
            get { return _cohort; }
            set { _cohort = value; }
        }

        [JsonName("executiontype")]
        [JsonProperty("executiontype")]
        public string executiontype
        {
            get { return _executiontype; }
            set { _executiontype = value; }
        }

        [JsonProperty("curriculumtype")]
        [JsonName("curriculumtype")]
        public string curriculumtype
        {
            get { return _curriculumtype; }
            set { _curriculumtype = value; }
        }

        [JsonProperty("mode")]
        [JsonName("mode")]
        public string mode
        {
            get { return _mode; }
            set { _mode = value; }
        }

        /// <summary>
        /// Held as text, not a bool, so tests against it are string comparisons.
        /// </summary>
        [JsonName("isfavorite")]
        [JsonProperty("isfavorite")]
        public string isfavorite
        {
            get { return _isfavorite; }
            set { _isfavorite = value; }
        }

        /// <summary>
        /// params is a C# keyword, hence the property name parameters for that key.
        /// </summary>
        [JsonName("params")]
        [JsonProperty("params")]
        public string parameters
        {
            get { return _parameters; }
            set { _parameters = value; }
        }

        /// <summary>
        /// Stored as the received text; no date or number parsing happens in this class.
        /// </summary>
        [JsonName("lastused")]
        [JsonProperty("lastused")]
        public string lastused
        {
            get { return _lastused; }
            set { _lastused = value; }
        }


        [JsonProperty("scores")]
        [JsonName("scores")]
        public string scores
        {
            get { return _scores; }
            set { _scores = value; }
        }
    }

}
