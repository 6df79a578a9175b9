/*
 * Carries one difficulty level's thresholds and completeness weight as a struct, copied field by
 * field on assignment.
 */
using System.Collections.Generic;

namespace Welnomex.SpeechScoring.SRI
{
    #region Exercise Settings
    public struct VDifficultyLevelStruct
    {
        public float PPSThreshold;
        public float WPMThreshold;
        public int wordPosterior;
        public int wordConfidence;
        public int word;
        public float phoneme;
        public int posteriorThreshould;
        public float completenessWeight;
        /// <summary>
        /// Copies of the struct share one list; it is null until assigned.
        /// </summary>
        public List<string> ExclusionWords;
    }
    #endregion
}
