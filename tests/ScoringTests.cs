/*
 * Checks how recognizer output is scored against a marked-up reading text. Difficulty levels load
 * from XML with per-model thresholds and weights, and the text loads from XML with word ids,
 * variants and attributes. vmResultRecognize aligns recognized words to text words, sets each
 * word's state and fills in the sentence metrics; the scored text can then be rendered as colored
 * markup. VSpeechScoringParser keeps the last rendered result in static state, so the tests clear
 * it or compare against it, and the Scoring collection keeps them sequential.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Welnomex.SpeechScoring.SRI;
using Welnomex.SpeechScoring.TextAudio;
using Xunit;

namespace SpeechCourse.Tests
{
    [Collection("Scoring")]
    public class ScoringTests
    {
        /// <summary>
        /// Two models: us has one level, while default has weights, extra level attributes, an
        /// assessment mode, an exclusion word and audio limits. The mode's rhythm weight is not a
        /// number and is expected to load as 0.
        /// </summary>
        public const string Levels = @"<Models>
  <model id=""us""><DifficultyLevels type=""us-reading"" posterior_threshould=""45"" confidence_threshould=""35"">
    <DifficultyLevel id=""1"" percentFA=""10"">Only</DifficultyLevel>
  </DifficultyLevels></model>
  <model id=""default""><DifficultyLevels type=""reading"" posterior_threshould=""40"" confidence_threshould=""30"" completeness_weight=""0.5"" fluency_weight=""0.25"">
    <DifficultyLevel id=""1"" percentFA=""20"" word_score_threshould=""50"" phoneme_threshould=""0.5"" WPM_Threshold=""200"" pps_threshold=""20"">Easy</DifficultyLevel>
    <DifficultyLevel id=""2"" percentFA=""30"">Hard</DifficultyLevel>
    <mode type=""assessment""><weight name=""accuracy_weight"">0.4</weight><weight name=""rhythm_weight"">x</weight></mode>
    <Exclusions><Exclusion>run</Exclusion></Exclusions>
    <AudioLimits><AudioLimit mode=""assessment""><RmsLow>0.1</RmsLow><RmsHigh>0.9</RmsHigh><Snr>10</Snr><Clip>5</Clip></AudioLimit></AudioLimits>
  </DifficultyLevels></model></Models>";

        /// <summary>
        /// Six words in two paragraphs: word 2 is bold, word 3 accepts dog or cat, and word 4 is
        /// the exclusion word run.
        /// </summary>
        private const string Text = @"<text><p actor_id=""tom""><s>
    <w id=""1"">Hello</w> <w id=""2"" bold=""True"">big</w> <w id=""3"" variants=""[dog cat]"">Dogs,</w></s></p>
    <p><s><w id=""4"">run</w> <w id=""5"">'Away.</w> <w id=""6"">Bye</w></s></p></text>";

        /// <summary>
        /// Builds a recognized word with posterior 90 and one phoneme per letter; any phoneme
        /// without a given score gets 0.9, so only the scores listed can fail.
        /// </summary>
        private static VWordScore W(string text, int confidence, int score, int start, int end, params float[] phonemeScores)
        {
            return new VWordScore
            {
                text = text, confidence = confidence, posterior = 90, score = score,
                wordStart = start, wordEnd = end, wordDurations = end - start,
                phonemes = text.Select((c, i) => new VPhonemeScore
                {
                    grapheme = c.ToString(), phoneme = c.ToString().ToUpper(), score = phonemeScores.Length > i ? phonemeScores[i] : 0.9f
                }).ToList()
            };
        }

        private static VDifficultyLevels LoadLevels(string model = "default")
        {
            var levels = new VDifficultyLevels();
            Assert.True(levels.vmLoadString(Levels, "levels.xml", model));
            return levels;
        }

        private static VTextAudio LoadText(string xml = Text)
        {
            var text = new VTextAudio();
            text.vmCreateFromXMLString(xml);
            return text;
        }

        /// <summary>The reader stops after "run": hello is right, big mispronounced, cat misread.</summary>
        private static VSentenceScore Reading()
        {
            // Sentence confidence is 70; big's second phoneme scores 0.2, and cat has confidence
            // 20, below the default model's 30.
            return new VSentenceScore
            {
                confidence = 70, score = 4,
                words = new List<VWordScore> { W("hello", 80, 70, 10, 50), W("big", 80, 30, 50, 80, 0.9f, 0.2f), W("cat", 20, 70, 80, 120), W("run", 80, 70, 130, 160) }
            };
        }

        [Fact]
        public void LevelsLoadFromAFolderWithModelFallback()
        {
            string folder = TestDb.NewFolder();
            File.WriteAllText(Path.Combine(folder, "levels.xml"), Levels);
            var levels = new VDifficultyLevels();
            // There is no model uk in the file, so the default model is loaded.
            Assert.True(levels.vmLoadFromFolder(folder, "levels.xml", "uk"));
            Assert.Equal("reading", levels.vpType);
            Assert.Equal(40, levels.vpPosteriorThreshould);
            Assert.Equal(0.5f, levels.vpCompletenessWeight);
            Assert.Equal(0.4f, levels.vpDifficultyLevelMode.Single().vpAccuracyWeight);
            Assert.Equal(0f, levels.vpDifficultyLevelMode.Single().vpRhythmWeight);
            Assert.Equal(new[] { "run" }, levels.vpExclusionWords);
            Assert.Equal(5f, levels.vpAudioLimits["assessment"].Clip);
            VDifficultyLevel easy = levels.vmGetDifficultyLevel(1);
            Assert.Equal(20, easy.vpPercentFA);
            Assert.Equal(200f, easy.vpWPMThreshold);
            Assert.Equal("Hard", levels.vmGetDifficultyLevel(2).vpText);
            // Level 2 sets no pps_threshold and is expected to default to 1.
            Assert.Equal(1f, levels.vmGetDifficultyLevel(2).vpPPSThreshold);
            // An unknown level id gives null.
            Assert.Null(levels.vmGetDifficultyLevel(3));

            Assert.Equal("us-reading", LoadLevels("us").vpType);
            // A file without model elements is read from its DifficultyLevels element, whatever
            // model is asked for.
            Assert.True(levels.vmLoadString("<Root><DifficultyLevels type=\"any\" posterior_threshould=\"1\" confidence_threshould=\"2\"/></Root>", "f", "us"));
            Assert.Equal("any", levels.vpType);
            // A levels element without confidence_threshould, an empty string and a missing file
            // all fail to load.
            Assert.False(levels.vmLoadString("<Models><model id=\"default\"><DifficultyLevels type=\"t\" posterior_threshould=\"1\"/></model></Models>", "f", "x"));
            Assert.False(levels.vmLoadString("", "f", "x"));
            Assert.False(levels.vmLoadFromFolder(folder, "missing.xml", "us"));
        }

        [Fact]
        public void ReadingIsScoredAgainstTheText()
        {
            // Clears the parser's stored result so that earlier tests cannot leak into this one.
            VSpeechScoringParser.vmClear();
            VTextAudio text = LoadText();
            VDifficultyLevels levels = LoadLevels();
            // Called with the default range and flag, the result's text is cat, the misread word.
            Assert.Equal("cat", VSpeechScoringParser.vmResultRecognize(Reading(), levels, 1, text).text);

            VSentenceScore score = Reading();
            VSpeechScoringParser.vmResultRecognize(score, levels, 1, text, -1, -1, true);
            // States: 0 correct, 1 mispronounced, 2 misread, -1 not read. Word 3 matches cat
            // through its variants but is misread because of confidence 20, and the reader stopped
            // after run, so words 5 and 6 get -1.
            Assert.Equal(new[] { "1:0", "2:1", "3:2", "4:0", "5:-1", "6:-1" }, score.words.Select(w => w.id + ":" + w.state));
            // Times count 10 ms units: speech runs from 10 to 160, which is 1.5 s, so 4 words give
            // 160 WPM and the 2 correct words give 80 CWPM.
            Assert.Equal(160, score.WPM, 6);
            Assert.Equal(80, score.CWPM, 6);
            // PPS counts 14 phonemes over the summed word durations, 40+30+40+30 = 140 units or
            // 1.4 s, which gives 10.
            Assert.Equal(10, score.PPS, 6);
            Assert.Equal(50, score.rhytm, 6);
            Assert.Equal(80, score.fluency, 6);
            // Completeness is 4 of the 6 text words reached, truncated to 66; accuracy is 2
            // correct of 4 read, and mispronounced and misread are 1 of 4 each.
            Assert.Equal(66, score.completeness);
            Assert.Equal(50, score.accuracy);
            Assert.Equal(25, score.mispronounced);
            Assert.Equal(25, score.misread);
            Assert.Equal(60, score.nativ);

            // TMP markup puts each word in a link with its id and gives each letter a color tag
            // from its phoneme. Bold is kept from the text, cat is shown in place of Dogs, and a
            // blank line separates the paragraphs. Unread words are shown in black with their text
            // as written.
            Assert.Equal("<link=\"1\"><color=#008000ff>H</color><color=#008000ff>e</color><color=#008000ff>l</color><color=#008000ff>l</color><color=#008000ff>o</color> </link>"
                + "<link=\"2\"><b><color=#008000ff>b</color><color=#ff0000ff>i</color><color=#008000ff>g</color></b> </link>"
                + "<link=\"3\"><color=#8b0000ff>c</color><color=#8b0000ff>a</color><color=#8b0000ff>t</color> </link>\r\n\r\n"
                + "<link=\"4\"><color=#008000ff>r</color><color=#008000ff>u</color><color=#008000ff>n</color> </link>"
                + "<link=\"5\"><color=#000000ff>'Away.</color> </link><link=\"6\"><color=#000000ff>Bye</color> </link>",
                VSpeechScoringParser.vmGetText(text, -1, -1, VTypeString.TMP));
            // Selecting word 2 shows the other words in a lower alpha and the selected word in
            // plain black.
            string selected = VSpeechScoringParser.vmGetTextSelected(text, 2, 2, VTypeString.HyperText);
            Assert.StartsWith("<a name=\"1\"><color=#00800055>H</color>", selected);
            Assert.Contains("<a name=\"2\"><b><color=#000000>big</color></b> </a>", selected);

            string stored = VSpeechScoringParser.vpTextRecognize;
            string error;
            // The simple variant returns the same rendering as the stored result, with an empty
            // error string.
            string simple = VSpeechScoringParser.vmResultRecognizeSimple(Reading(), levels, 1, text, -1, -1, true, out error);
            Assert.Equal(stored, simple);
            Assert.Equal(string.Empty, error);
            // A score with an error gives an empty result, the error wrapped in dark red, and the
            // stored result is left as it was.
            Assert.Equal(string.Empty, VSpeechScoringParser.vmResultRecognizeSimple(new VSentenceScore { error = "no audio" }, levels, 1, text, -1, -1, true, out error));
            Assert.Equal("<color=#8b0000>no audio</color>", error);
            Assert.Same(stored, VSpeechScoringParser.vpTextRecognize);

            // The full variant stores the colored error as the result instead.
            VSpeechScoringParser.vmResultRecognize(new VSentenceScore { error = "busy" }, levels, 1, text, -1, -1, true);
            Assert.Equal("<color=#8b0000>busy</color>", VSpeechScoringParser.vpTextRecognize);
        }

        [Fact]
        public void WordStatesFollowTheThresholds()
        {
            VDifficultyLevels levels = LoadLevels();
            // Failed phonemes make a word mispronounced only below the word threshold, and never
            // for an exclusion word; low posterior or confidence makes it misread.
            var score = new VSentenceScore
            {
                confidence = 40, score = 1,
                words = new List<VWordScore> { W("hello", 80, 60, 10, 50, 0.1f), W("big", 30, 30, 50, 80), W("cat", 80, 30, 80, 120, 0.9f, 0.9f, 0.9f),
                                               W("run", 80, 10, 130, 160, 0.1f, 0.1f, 0.1f), W("'away.", 80, 70, 160, 200), W("xyz", 80, 70, 200, 250) }
            };
            // A posterior of 39 is below the level's 40, which marks big as misread.
            score.words[1].posterior = 39;
            VSpeechScoringParser.vmResultRecognize(score, levels, 1, LoadText(), -1, -1, true);
            // hello stays correct at score 60 despite a failed phoneme, since 60 is not below the
            // threshold of 50; run stays correct as an exclusion word; xyz matches no text word
            // and gets 3.
            Assert.Equal(new[] { 0, 2, 0, 0, 0, 3 }, score.words.Select(w => w.state));
            // A misread word has all of its phonemes marked as failed.
            Assert.True(score.words[1].phonemes.All(p => p.failed == true));
            Assert.True(score.words[0].phonemes[0].failed);
            // Confidence under 45 gives no completeness; the mismatch counts as spoken, not correct.
            Assert.Equal(0, score.completeness);
            Assert.Equal(66, score.accuracy);
            Assert.Equal(0, score.nativ);
        }

        [Fact]
        public void MetricsHaveTheirEdges()
        {
            VDifficultyLevels levels = LoadLevels();
            levels.vpCompletenessWeight = 0;
            VSentenceScore score = Reading();
            // Zeroing the durations leaves only the added word to count for PPS and rhythm.
            score.words.ForEach(w => w.wordDurations = 0);
            score.words.Add(W("'away.", 80, 70, 960, 1010));
            VSpeechScoringParser.vmResultRecognize(score, levels, 1, LoadText(), -1, -1, true);
            // 5 spoken words, 3 of them correct, in 10 s; only 'away. has a duration: 6 phonemes in 0.5 s.
            Assert.Equal(30, score.WPM, 6);
            Assert.Equal(18, score.CWPM, 6);
            Assert.Equal(12, score.PPS, 6);
            Assert.Equal(60, score.rhytm, 6);
            // Without a completeness weight, accuracy counts the missing word too: 3 of 6.
            Assert.Equal(50, score.accuracy);
            // Completeness is 5 of 6 words reached, since only Bye is missing.
            Assert.Equal(83, score.completeness);

            // An empty recognition marks every text word as unread and leaves the rates and
            // fluency at zero.
            VSentenceScore silent = new VSentenceScore { confidence = 10, score = 1, words = new List<VWordScore>() };
            VSpeechScoringParser.vmResultRecognize(silent, levels, 1, LoadText(), -1, -1, true);
            Assert.Equal(6, silent.words.Count(w => w.state == -1));
            Assert.Equal(0, silent.WPM);
            Assert.Equal(0, silent.PPS);
            Assert.Equal(0, silent.fluency);
            Assert.Equal(0, silent.mispronounced);
        }

        /// <summary>
        /// Each row gives word 1's variants, the words recognized before end, and how many of them
        /// should map to word 1 with the given state; brackets list alternatives, ? marks a word as
        /// optional and parentheses group words.
        /// </summary>
        [Theory]
        [InlineData("a [b c]", "a c", 2, 0)]
        [InlineData("?x y", "y", 1, 0)]
        [InlineData("(a b) c", "a b c", 3, 0)]
        // An optional word whose first letter comes again inside it ends at the next space.
        [InlineData("?that is", "is", 1, 0)]
        // An optional group that is not said takes no recognised word.
        [InlineData("?(um)", "", 0, 0)]
        // A recognised word that matches no variant, or only begins like one, is a mismatch.
        [InlineData("[dog cat]", "cow", 1, 3)]
        [InlineData("[dog cat]", "cats", 1, 3)]
        public void VariantSyntaxMatchesEveryForm(string variants, string spoken, int count, int state)
        {
            // Word 2, end, follows the word under test, so each row also checks that alignment
            // goes on past the variants.
            VTextAudio text = LoadText("<text><p><s><w id=\"1\" variants=\"" + variants + "\">Word</w> <w id=\"2\">end</w></s></p></text>");
            // Splitting gives one recognized word per token, each lasting 0 to 10, and an empty
            // string gives none.
            var score = new VSentenceScore { confidence = 80, score = 5, words = spoken.Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries).Select(x => W(x, 80, 70, 0, 10)).ToList() };
            score.words.Add(W("end", 80, 70, 10, 20));
            VSpeechScoringParser.vmResultRecognize(score, LoadLevels(), 1, text, -1, -1, true);
            Assert.Equal(count, score.words.Count(w => w.id == 1 && w.state == state));
            Assert.Equal(0, score.words.Single(w => w.id == 2).state);
        }

        [Fact]
        public void WordWithBlankVariantsIsNotScored()
        {
            // A variants value of a single space leaves word 2 unscored, so recognizing birds and
            // sing maps only to ids 1 and 3.
            VTextAudio text = LoadText("<text><p><s><w id=\"1\">Birds</w> <w id=\"2\" variants=\" \">um</w> <w id=\"3\">sing</w></s></p></text>");
            var score = new VSentenceScore { confidence = 80, score = 5, words = new List<VWordScore> { W("birds", 80, 70, 0, 10), W("sing", 80, 70, 10, 20) } };
            VSpeechScoringParser.vmResultRecognize(score, LoadLevels(), 1, text, -1, -1, true);
            Assert.Equal(new[] { "1:0", "3:0" }, score.words.Select(w => w.id + ":" + w.state));
        }

        [Fact]
        public void RangeLimitsTheWordsScored()
        {
            VSentenceScore score = new VSentenceScore { confidence = 80, score = 5, words = new List<VWordScore> { W("run", 80, 70, 0, 10), W("'away.", 80, 70, 10, 20) } };
            // Only words 4 to 5 are scored; both are read, so completeness is 100 even though the
            // other words are missing.
            VSpeechScoringParser.vmResultRecognize(score, LoadLevels(), 1, LoadText(), 4, 5, true);
            Assert.Equal(new[] { "4:0", "5:0" }, score.words.Select(w => w.id + ":" + w.state));
            Assert.Equal(100, score.completeness);
        }

        [Fact]
        public void AudioQualityIsClassedAgainstItsLimits()
        {
            var quality = new VAudioQuality { snrABS = 10, clippedABS = 5, rmsABS = 0.05f };
            // With limits 10, 5, 0.1 and 0.9, an SNR equal to its limit counts as high noise,
            // clipping equal to its limit counts as normal, and RMS 0.05 is low.
            quality.vmCheckLimit(10, 5, 0.1f, 0.9f);
            Assert.Equal(VEnumAudioSNR.HighNoise, quality.snr);
            Assert.Equal(VEnumAudioClipped.Normal, quality.clipped);
            Assert.Equal(VEnumAudioRMS.Low, quality.rms);
            quality = new VAudioQuality { snrABS = 11, clippedABS = 6, rmsABS = 0.95f };
            // One above each limit turns SNR normal and clipping high, and an RMS above 0.9 is
            // high.
            quality.vmCheckLimit(10, 5, 0.1f, 0.9f);
            Assert.Equal(VEnumAudioSNR.Normal, quality.snr);
            Assert.Equal(VEnumAudioClipped.High, quality.clipped);
            Assert.Equal(VEnumAudioRMS.High, quality.rms);
            quality.rmsABS = 0.9f;
            // An RMS equal to the high bound is normal, so that bound is inclusive.
            quality.vmCheckLimit(10, 5, 0.1f, 0.9f);
            Assert.Equal(VEnumAudioRMS.Normal, quality.rms);
        }
    }
}
