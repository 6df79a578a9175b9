/*
 * Holds the score payload for one course: its IDNumber, a course score kept as text, and an array
 * of VScoresActivityAPI activity entries.
 */
using Pathfinding.Serialization.JsonFx;
using Newtonsoft.Json;

namespace Moodle
{
    public class VCMIParamsAPI
    {
        private string _IDNumber;
        private string _courseScore;
        private VScoresActivityAPI[] _activities;

        /// <summary>
        /// The vp-prefixed property names differ from the JSON keys; the attributes, not the names,
        /// set the keys IDNumber, course_score and activities.
        /// </summary>
        [JsonName("IDNumber")]
        [JsonProperty("IDNumber")]
        public string vpIDNumber
        {
            get { return _IDNumber;}
            set { _IDNumber = value; }
        }

        [JsonProperty("course_score")]
        [JsonName("course_score")]
        public string vpCourseScore
        {
            get { return _courseScore; }
            set { _courseScore = value; }
        }

        [JsonProperty("activities")]
        [JsonName("activities")]
        public VScoresActivityAPI[] vpActivities
        {
            get { return _activities; }
            set { _activities = value; }
        }
    }
}
