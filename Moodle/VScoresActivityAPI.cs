using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;
using Newtonsoft.Json;

namespace Moodle
{
    /// <summary>
    /// Score payload for one activity. Each property has both JsonFx and Newtonsoft attributes, so
    /// both serializers read and write the same wire names.
    /// </summary>
    public class VScoresActivityAPI
    {
        private long vpVpScoId;
        private long vpVpAttempt;
        private List<VScoresActivityParameter> vpVpParams;

        /// <summary>
        /// The wire name is "id", but the value lands in vpScoId.
        /// </summary>
        [JsonName("id")]
        [JsonProperty("id")]
        public long vpScoId
        {
            get { return vpVpScoId; }
            set { vpVpScoId = value; }
        }

        [JsonProperty("attempt")]
        [JsonName("attempt")]
        public long vpAttempt
        {
            get { return vpVpAttempt; }
            set { vpVpAttempt = value; }
        }

        /// <summary>
        /// Can be null when "params" is missing from the incoming JSON.
        /// </summary>
        [JsonName("params")]
        [JsonProperty("params")]
        public List<VScoresActivityParameter> vpParams
        {
            get { return vpVpParams; }
            set { vpVpParams = value; }
        }
    }
}
