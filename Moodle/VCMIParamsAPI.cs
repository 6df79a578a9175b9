using Pathfinding.Serialization.JsonFx;
using Newtonsoft.Json;

namespace Moodle
{
    /// <summary>
    /// Course-level score payload. The attribute pairs keep the JsonFx and Newtonsoft names
    /// identical.
    /// </summary>
    public class VCMIParamsAPI
    {
        private string vpVpIDNumber;
        private string vpVpCourseScore;
        private VScoresActivityAPI[] vpVpActivities;

        [JsonName("IDNumber")]
        [JsonProperty("IDNumber")]
        public string vpIDNumber
        {
            get { return vpVpIDNumber;}
            set { vpVpIDNumber = value; }
        }

        /// <summary>
        /// The course score travels as a string, so no numeric parsing happens here.
        /// </summary>
        [JsonProperty("course_score")]
        [JsonName("course_score")]
        public string vpCourseScore
        {
            get { return vpVpCourseScore; }
            set { vpVpCourseScore = value; }
        }

        /// <summary>
        /// The array is null when "activities" is missing from the JSON.
        /// </summary>
        [JsonProperty("activities")]
        [JsonName("activities")]
        public VScoresActivityAPI[] vpActivities
        {
            get { return vpVpActivities; }
            set { vpVpActivities = value; }
        }
    }
}
