/*
 * Checks how one XML text is rendered, coloured during playback, turned into a recognition grammar
 * and searched. The text has three paragraphs from two actors and seven numbered words, each with
 * a range of audio samples. Load builds a new instance for each test, so no test sees another's
 * changes. The sample packs in the edge cases: a header-styled word, a bold word with an image, a
 * tab, an italic word with variants, a word with blank variants, a line break, a word with no
 * following space and its own dictionary text, and words with leading or trailing punctuation.
 */
using System.IO;
using Welnomex.SpeechScoring.TextAudio;
using Xunit;

namespace SpeechCourse.Tests
{
    public class TextAudioTests
    {
        /// <summary>
        /// Audio values are sample positions; the first word starts at 100 and the last ends at
        /// 2400, which the span checks below rely on.
        /// </summary>
        public const string Xml = @"<text size=""24"" font=""verdana"" width=""600"">
<p actor_id=""tom"" descr=""Tom speaks"">
  <s start_audio=""100"" end_audio=""900"">
    <w start_audio=""100"" end_audio=""300"" id=""1"" style=""header"">Hello</w>
    <w start_audio=""300"" end_audio=""500"" id=""2"" bold=""True"" image=""cat.png"">big</w>
    <tab/>
    <w start_audio=""500"" end_audio=""900"" id=""3"" italic=""True"" variants=""[dog cat]"">Dogs,</w>
  </s>
</p>
<p actor_id=""ann"">
  <s start_audio=""1000"" end_audio=""2000"">
    <w start_audio=""1000"" end_audio=""1200"" id=""4"" variants="" "">(aside)</w>
    <br/>
    <w start_audio=""1200"" end_audio=""1500"" id=""5"" space=""False"" dict_text=""Run"">run</w>
    <w start_audio=""1500"" end_audio=""2000"" id=""6"">'Away.</w>
  </s>
</p>
<p actor_id=""tom""><s><w id=""7"" start_audio=""2100"" end_audio=""2400"">.Bye</w></s></p>
</text>";

        private static VTextAudio Load()
        {
            var text = new VTextAudio();
            // Set before loading; with it the header-styled word 1 comes out bold, as the expected
            // strings show.
            text.vpIsShowHeaderBold = true;
            text.vmCreateFromXMLString("story", Xml);
            return text;
        }

        [Fact]
        public void FileLoadsLikeTheString()
        {
            string file = Path.Combine(TestDb.NewFolder(), "text.xml");
            File.WriteAllText(file, Xml);
            var text = new VTextAudio();
            text.vpIsShowHeaderBold = true;
            // The first argument becomes vpDescription, font size and name come from the root's
            // attributes, and the first page's description comes from the paragraph's descr.
            text.VCreateFromXMLFile("from file", file);
            Assert.Equal("from file", text.vpDescription);
            Assert.Equal(24, text.vpFontSize);
            Assert.Equal("verdana", text.vpFontName);
            Assert.Equal("Tom speaks", text.vpTextPages[0].vpDescription);
            Assert.Equal(Load().vmGetString(VTypeString.TMP), text.vmGetString(VTypeString.TMP));

            // Words may also sit directly in a paragraph.
            text.vmCreateFromXMLString("<text><p><w id=\"1\" start_audio=\"10\">Hello</w><w id=\"2\">world.</w></p></text>");
            // With no sentence element each word still becomes a link with a trailing space, and a
            // word without start_audio still loads.
            Assert.Equal("<link=\"1\">Hello </link><link=\"2\">world. </link>", text.vmGetString(VTypeString.TMP));
        }

        [Fact]
        public void TextRendersInEveryForm()
        {
            VTextAudio text = Load();
            // Each spoken word is a link carrying its id; the tab becomes four spaces in a fixed
            // colour, word 4 with blank variants is unlinked, br gives one line break, space=False
            // drops the space after run, and paragraphs are joined by two line breaks.
            Assert.Equal("<link=\"1\"><b>Hello</b> </link><link=\"2\"><b>big</b> </link><color=#000000>    </color><link=\"3\"><i>Dogs,</i> </link>\r\n"
                + "\r\n<color=#000000>(aside)</color>\r\n<link=\"5\">run</link><link=\"6\">'Away. </link>\r\n\r\n<link=\"7\">.Bye </link>", text.vmGetString(VTypeString.TMP));
            Assert.StartsWith("<a name=\"1\"><b>Hello</b> </a><a name=\"2\">", text.vmGetString(VTypeString.HyperText));
            Assert.StartsWith("<b>Hello</b> <b>big</b> <color=#000000>    </color><i>Dogs,</i> \r\n", text.vmGetString(VTypeString.Unity));
            // Arguments 2 and 3 put the colour prefix on words 2 and 3; spaces become &nbsp;, the
            // tab four of them, and in this form word 4 is linked.
            Assert.Equal("<a href='1'>Hello&nbsp;</a><a href='2'>[0000FF]big&nbsp;</a>&nbsp;&nbsp;&nbsp;&nbsp;<a href='3'>[0000FF]Dogs,&nbsp;</a><br><br>"
                + "<a href='4'>(aside)&nbsp;</a><br><a href='5'>run</a><a href='6'>'Away.&nbsp;</a><br><br><a href='7'>.Bye&nbsp;</a><br>", text.vmGetStringHTML(2, 3));
            // Page 1 is the second paragraph alone, wrapped in one colour tag and opening and
            // closing with a line break.
            Assert.Equal("<color=#000000>\r\n<color=#000000>(aside)</color>\r\n<link=\"5\"><color=#000000>run</color></link><link=\"6\"><color=#000000>'Away. </color></link>\r\n</color>",
                         text.vmGetPageTMP(1));
        }

        [Fact]
        public void PlaybackColoursWordsWhoseStartHasPassed()
        {
            VTextAudio text = Load();
            // At position 0 no word has started, so the coloured output equals the plain TMP.
            Assert.Equal(text.vmGetString(VTypeString.TMP), text.vmGetColorString(0, 1, -1, VTypeString.TMP));
            // At 600, words 1 to 3 (starts 100, 300, 500) take the second colour; other words, the
            // tab and the unspoken word take the first, all inside an outer tag of that first
            // colour.
            Assert.Equal("<color=#555555><link=\"1\"><color=#00AA00><b>Hello</b> </color></link><link=\"2\"><color=#00AA00><b>big</b> </color></link><color=#555555>    </color>"
                + "<link=\"3\"><color=#00AA00><i>Dogs,</i> </color></link>\r\n\r\n<color=#555555>(aside)</color>\r\n<link=\"5\"><color=#555555>run</color></link>"
                + "<link=\"6\"><color=#555555>'Away. </color></link>\r\n\r\n<link=\"7\"><color=#555555>.Bye </color></link></color>", text.vmGetColorString(600, 1, -1, VTypeString.TMP));
            // In dialog 1 at position 1300, word 5 (start 1200) is coloured and word 6 (start
            // 1500) is not; the hypertext form links by name.
            Assert.Equal("<color=#555555>\r\n<color=#555555>(aside)</color>\r\n<a name=\"5\"><color=#00AA00>run</color></a><a name=\"6\"><color=#555555>'Away. </color></a></color>",
                         text.vmGetDialogColorString(1, 1300, -1, -1, VTypeString.HyperText));
            // Given only two ids, words 2 to 3 are coloured and no word is linked.
            Assert.Contains("<color=#555555><b>Hello</b> <color=#00AA00><b>big</b> </color>", text.vmGetColorString(2, 3, VTypeString.TMP));
        }

        [Fact]
        public void GrammarLeavesOutUnspokenWordsAndNestsTheRest()
        {
            VTextAudio text = Load();
            // Each word after the first is nested as an optional group, variants replace the
            // word's text, and word 4, whose variants are blank, is dropped.
            Assert.Equal("Hello ?(big ?([dog cat] ?(run ?('Away. ?(.Bye )))))", text.vmGetStringForRecognize());
            // Ids 2 to 5 cut the chain down to big, word 3's variants and run.
            Assert.Equal("big ?([dog cat] ?(run ))", text.vmGetStringForRecognizeAdv(2, 5));
            // A start of -1 gives the full grammar even with an end of 5.
            Assert.Equal(text.vmGetStringForRecognize(), text.vmGetStringForRecognizeAdv(-1, 5));
            // The flat form keeps word 4's single-space variant, which gives three spaces before
            // run, and it adds a space after run despite space=False.
            Assert.Equal("Hello big [dog cat]   run 'Away. .Bye ", text.vmGetStringForRecognizeSimple());
        }

        [Fact]
        public void WordsAndAudioPositionsAreLookedUpById()
        {
            VTextAudio text = Load();
            // Variants are returned in place of a word's text; word 4's blank variants fall back
            // to its text, and an unknown id gives null.
            Assert.Equal("[dog cat]", text.vmGetWordByID(3));
            Assert.Equal("(aside)", text.vmGetWordByID(4));
            Assert.Null(text.vmGetWordByID(9));
            // dict_text is returned as written; otherwise the text is lowercased with leading and
            // trailing punctuation removed, and variants are ignored.
            Assert.Equal("Run", text.vmGetWordDictionaryByID(5));
            Assert.Equal("away", text.vmGetWordDictionaryByID(6));
            Assert.Equal("bye", text.vmGetWordDictionaryByID(7));
            Assert.Equal("dogs", text.vmGetWordDictionaryByID(3));
            Assert.True(text.vmGetWordStructureByID(2).vpBold);

            // 2300 is 2400 − 100, from the first start to the last end; 800 is 900 − 100, the span
            // of words 1 to 3.
            Assert.Equal(2300, text.vmSamplesOfText());
            Assert.Equal(800, text.vmSamplesOfText(3));
            Assert.Equal(1200, text.GetAudioStartSampleOfWord(5));
            Assert.Equal(1500, text.GetAudioEndSampleOfWord(5));
            // Ids outside the text fall back to 0 for a start and to the last end, 2400, for an
            // end.
            Assert.Equal(0, text.GetAudioStartSampleOfWord(-1));
            Assert.Equal(2400, text.GetAudioEndSampleOfWord(99));
        }

        [Fact]
        public void ActorsDialogsAndExcerpts()
        {
            VTextAudio text = Load();
            // Each actor is listed once, in order of first appearance, while the sequence has one
            // entry per paragraph.
            Assert.Equal(new[] { "tom", "ann" }, text.vmGetAllActorsID());
            Assert.Equal(new[] { "tom", "ann", "tom" }, text.vmGetSequenceActorsID());
            Assert.Equal(new[] { 0, 2 }, text.vmGetIndexDialogByActorsID("tom"));
            // The index counts only that actor's paragraphs, so 1 is its second one; an index past
            // them, or an unknown actor, gives null.
            Assert.Equal("\r\n.Bye ", text.vmGetActorText("tom", 1, VTypeString.Unity));
            Assert.Null(text.vmGetActorText("tom", 2, VTypeString.Unity));
            Assert.Null(text.vmGetActorText("bob", VTypeString.Unity));
            Assert.Equal(3, text.vmGetDialogsText(VTypeString.Unity).Count);
            // Unlike actor text, an out-of-range dialog index yields an empty string rather than
            // null.
            Assert.Equal(string.Empty, text.vmGetDialogText(3, VTypeString.Unity));

            Assert.Equal("Hello ", text.vmGetWords(1));
            // Paragraph 1, sentence 0 keeps the leading line break, the unspoken word and the br;
            // a missing paragraph gives an empty string.
            Assert.Equal("\r\n(aside) \r\nrun'Away. ", text.vmGetSentence(1, 0));
            Assert.Equal(string.Empty, text.vmGetSentence(5, 0));
            Assert.Equal("cat.png", text.vmGetFirstImage());
        }
    }
}
