/*
 * Holds two integer JSON values, read and quiz; an absent key leaves 0, the same as an explicit
 * zero.
 */
using Pathfinding.Serialization.JsonFx;
using Newtonsoft.Json;

namespace Moodle
{
    public class VCourseScoreJSON
    {
        private int _read;
        private int _quiz;

        [JsonProperty("read")]
        [JsonName("read")]
        public int read
        {
            get { return _read; }
            set { _read = value; }
        }

        [JsonName("quiz")]
        [JsonProperty("quiz")]
        public int quiz
        {
            get { return _quiz; }
            set { _quiz = value; }
        }
    }
}
