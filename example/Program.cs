/*
 * Scores one recorded reading end to end: loads the text and difficulty level 1 from the data
 * folder beside the executable, starts the native recognizer, recognizes the WAV given as first
 * argument (or the sample) and prints word states and scores. The result arrives through
 * veRecognizeCompleted and is read as soon as vmRecognize returns.
 */
using System;
using System.IO;
using Welnomex.SpeechScoring.SRI;
using Welnomex.SpeechScoring.TextAudio;

// A host's part, and no more: load the text and the difficulty levels, start the recognizer,
// recognize a reading of the text and score it.
// Usage: dotnet run --project example -- [file.wav]
class Program
{
    static int Main(string[] args)
    {
        string data = Path.Combine(AppContext.BaseDirectory, "data");
        string wav = args.Length > 0 ? args[0] : Path.Combine(data, "reading.wav");

        var text = new VTextAudio();
        text.VCreateFromXMLFile("example", Path.Combine(data, "text.xml"));
        var levels = new VDifficultyLevels();
        levels.vmLoadFromFolder(data, "levels.xml", "default");
        VDifficultyLevel level = levels.vmGetDifficultyLevel(1);

        VSentenceScore score = null;
        string message = null;
        var recognizer = new VSRINativ();
        recognizer.veRecognizeCompleted += (result, note) => { score = result; message = note; };
        recognizer.vmInitSRI(new VModel { key = "en-us", grammar = "reading.grammar", package = "en-us", merge = "merge.dic" }, false);

        string error = recognizer.vmRecognize(level.vpPercentFA, text.vmGetStringForRecognize(), wav);
        // A null score means the handler never ran; any text in error or in the handler's note
        // also counts as a failure.
        if (error != string.Empty || score == null || message != string.Empty)
        {
            Console.Error.WriteLine("recognition failed: " + error + message);
            return 1;
        }

        VSpeechScoringParser.vmResultRecognize(score, levels, level.vpID, text, -1, -1, true);
        foreach (VWordScore word in score.words)
            Console.WriteLine("{0,3} {1,-10} {2}", word.id, word.text, new[] { "missing", "correct", "mispronounced", "misread", "mismatch" }[word.state + 1]);
        Console.WriteLine("WPM {0:0} CWPM {1:0} PPS {2:0.0} fluency {3:0} rhythm {4:0} completeness {5:0} accuracy {6:0} nativeness {7}",
                          score.WPM, score.CWPM, score.PPS, score.fluency, score.rhytm, score.completeness, score.accuracy, score.nativ);
        Console.WriteLine(VSpeechScoringParser.vmGetText(text, -1, -1, VTypeString.TMP));
        VSRIHelper.vmClose(recognizer.vpRecognizer);
        return 0;
    }
}
