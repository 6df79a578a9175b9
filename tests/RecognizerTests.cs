/*
 * Runs the native speech recognizer end to end on generated WAV files. Start initialises it with a
 * model and waits for the init event. Each recognition reports its score and message through
 * veRecognizeCompleted. The recognizer handle is then used for the audio quality checks, playback
 * and closing. One test follows a recording through recognition and scoring against a marked-up
 * text; the other covers silent input, a missing file and a failure code. The Scoring collection
 * keeps these tests sequential with the scoring tests.
 */
using System;
using System.IO;
using System.Linq;
using Welnomex.SpeechScoring.SRI;
using Welnomex.SpeechScoring.TextAudio;
using Xunit;

namespace SpeechCourse.Tests
{
    [Collection("Scoring")]
    public class RecognizerTests
    {
        /// <summary>A 16 kHz mono WAV: a 440 Hz tone for each (seconds, amplitude) pair, silence between.</summary>
        public static string Wav(params double[] parts)
        {
            var samples = new System.Collections.Generic.List<short>();
            for (int p = 0; p < parts.Length; p += 2)
            {
                // parts must hold (seconds, amplitude) pairs; each duration becomes a sample count
                // at 16 kHz, for example 0.3 s gives 4800 samples, and amplitude 0 gives silence.
                int count = (int)(parts[p] * 16000);
                for (int i = 0; i < count; i++)
                    samples.Add((short)(parts[p + 1] * Math.Sin(2 * Math.PI * 440 * i / 16000)));
            }
            string file = Path.Combine(TestDb.NewFolder(), "reading.wav");
            using (var writer = new BinaryWriter(File.Create(file)))
            {
                // Writes the 44-byte PCM WAV header: the RIFF size is 36 plus the data bytes, then
                // a 16-byte format chunk with PCM, one channel, 16000 Hz, 32000 bytes per second,
                // block align 2 and 16 bits, then a data chunk of two bytes per sample.
                writer.Write("RIFF".ToCharArray()); writer.Write(36 + samples.Count * 2); writer.Write("WAVEfmt ".ToCharArray());
                writer.Write(16); writer.Write((short)1); writer.Write((short)1); writer.Write(16000); writer.Write(32000);
                writer.Write((short)2); writer.Write((short)16); writer.Write("data".ToCharArray()); writer.Write(samples.Count * 2);
                foreach (short s in samples) writer.Write(s);
            }
            return file;
        }

        private static VSRINativ Start()
        {
            var sri = new VSRINativ();
            bool ready = false;
            sri.veInitCompleted += () => ready = true;
            sri.vmInitSRI(new VModel { grammar = "reading.grammar", merge = "merge.dic", package = "en-us" }, false);
            // ready is checked straight after the call, so the init event is expected to fire
            // before vmInitSRI returns.
            Assert.True(ready);
            Assert.True(sri.vpInitCompleted);
            return sri;
        }

        [Fact]
        public void RecordingIsRecognizedAgainstTheText()
        {
            VSRINativ sri = Start();
            VSentenceScore score = null;
            string message = null;
            sri.veRecognizeCompleted += (s, m) => { score = s; message = m; };
            var text = new VTextAudio();
            text.vmCreateFromXMLString("<text><p><s><w id=\"1\">Hello</w> <w id=\"2\" variants=\"[big large]\">big</w> <w id=\"3\">World!</w></s></p></text>");
            // Three tones, one per word, with silence between them; the last one uses the full
            // 16-bit amplitude 32767 and is expected to register as clipping further down.
            string wav = Wav(0.5, 0, 0.3, 8000, 0.1, 0, 0.2, 8000, 0.1, 0, 0.3, 32767, 0.5, 0);
            // An empty return means success; the score arrives through the event, which is
            // expected to have fired by the time the call returns.
            Assert.Equal(string.Empty, sri.vmRecognize(20, text.vmGetStringForRecognize(), wav));

            Assert.Equal(string.Empty, message);
            // Recognized words come back lowercased with their punctuation kept, and each phoneme
            // carries a letter of its word.
            Assert.Equal(new[] { "hello", "big", "world!" }, score.words.Select(w => w.text));
            Assert.Equal(new[] { "h", "e", "l", "l", "o" }, score.words[0].phonemes.Select(p => p.grapheme));
            Assert.Equal(0, score.audioQuality.trunc);
            Assert.True(score.audioQuality.clippedABS > 0);

            // A choice in the text is one word of the recognition and of the score.
            var levels = new VDifficultyLevels();
            Assert.True(levels.vmLoadString(ScoringTests.Levels, "levels.xml", "default"));
            // Passing the text maps each recognized word to the id of its text word; the word with
            // variants counts once, so the ids run 1, 2, 3.
            VSpeechScoringParser.vmResultRecognize(score, levels, 1, text, -1, -1, true);
            Assert.Equal(new[] { 1, 2, 3 }, score.words.Select(w => w.id));

            IntPtr recognizer = sri.vpRecognizer;
            Assert.Equal(VAudioCheckSNR.Normal, VSRIHelper.vmCheckAudioSNR(recognizer, 20));
            Assert.Equal(VAudioCheckClipped.High, VSRIHelper.vmCheckAudioClipped(recognizer, 0));
            Assert.Equal(VAudioCheckRMS.Normal, VSRIHelper.vmCheckAudioRMS(recognizer, 0.05f, 0.9f));
            Assert.Equal(VAudioCheckVolume.Normal, VSRIHelper.vmCheckAudioVolume(recognizer));
            // The scoring dump starts with the first word's phoneme and grapheme, padded into
            // fixed-width columns.
            Assert.StartsWith("H          h          ", VSRIHelper.vmGetScoring(recognizer));
            Assert.Equal(0, VSRIHelper.vmPlayLastUtterance(recognizer));
            sri.vmSetInputLevel(60);
            VSRIHelper.vmClose(recognizer);
        }

        [Fact]
        public void SilenceIsClassedLowAndBadFilesReportTheirError()
        {
            VSRINativ sri = Start();
            // Nothing has been recognized yet, so playing the last utterance is expected to throw.
            Assert.Throws<SRIException>(() => VSRIHelper.vmPlayLastUtterance(sri.vpRecognizer));
            VSentenceScore score = null;
            sri.veRecognizeCompleted += (s, m) => score = s;

            // Two seconds of silence against a grammar string with an optional group; its RMS is
            // expected to be classed as Low.
            sri.vmRecognize(20, "one ?(two )", Wav(2, 0));
            Assert.Equal(VAudioCheckRMS.Low, VSRIHelper.vmCheckAudioRMS(sri.vpRecognizer, 0.05f, 0.9f));

            score = null;
            string missing = Path.Combine(TestDb.NewFolder(), "missing.wav");
            // A missing file comes back as an error string instead of an exception, and the
            // completion event does not fire, so score stays null.
            Assert.Equal(">> 3: failed to recognize file", sri.vmRecognize(20, "one", missing));
            Assert.Null(score);
            VSRIHelper.vmClose(sri.vpRecognizer);

            // A failed vector count is reported before any vector is read.
            var debug = new VSRINativ();
            // A recognizer initialised with no model and the debug flag is expected to fail when
            // asked for the vector count, with code 18 in the message.
            debug.vmInitSRI(null, true);
            Assert.Equal(">> 18: failed to get scoring vectors size",
                Assert.Throws<SRIException>(() => VSRIHelper.vmGetScoringVectors(debug.vpRecognizer, out _, out _, out _)).Message);
        }
    }
}
