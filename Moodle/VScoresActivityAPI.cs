/*
 * One activity entry inside VCMIParamsAPI: the key id maps to vpScoId, attempt maps to vpAttempt,
 * and params maps to a list of VScoresActivityParameter name/value pairs.
 */
using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;
using Newtonsoft.Json;

namespace Moodle
{
    public class VScoresActivityAPI
    {
        private long _scoId;
        private long _attempt;
        private List<VScoresActivityParameter> _params;

        [JsonName("id")]
        [JsonProperty("id")]
        public long vpScoId
        {
            get { return _scoId; }
            set { _scoId = value; }
        }

        [JsonProperty("attempt")]
        [JsonName("attempt")]
        public long vpAttempt
        {
            get { return _attempt; }
            set { _attempt = value; }
        }

        /// <summary>
        /// Null unless set or present in the JSON; callers adding parameters must create the list
        /// first.
        /// </summary>
        [JsonName("params")]
        [JsonProperty("params")]
        public List<VScoresActivityParameter> vpParams
        {
            get { return _params; }
            set { _params = value; }
        }
    }
}
