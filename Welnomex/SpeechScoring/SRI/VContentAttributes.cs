/*
 * Holds attribute-name strings as constants, VContentAttributes for score values and
 * VDifficultyAttributes for threshold values; because they are const, each use gets the literal
 * compiled in.
 */
using System;

namespace Welnomex.SpeechScoring.SRI
{
    internal static class VContentAttributes
    {
        public const String posterior = "postScore";
        public const String confidence = "confScore";
        public const String score = "score";
    }
    internal static class VDifficultyAttributes
    {
        public const String wordPosterior = "posterior_threshould";
        public const String wordConfidence = "confidence_threshould";
        public const String wordScore = "word_score_threshould";
        public const String phoneme = "phoneme_threshould";
    }
}
