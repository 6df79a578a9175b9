/*
 * Holds one parsed text-with-audio document as a list of paragraphs. Each paragraph holds
 * sentences, and each sentence holds words with an id, audio start and end samples, text, optional
 * variants and style flags. The class turns this model into display strings and recognition
 * strings. vmCreateFromXMLString, directly or through VCreateFromXMLFile, must run first: it
 * replaces the shared paragraph list that every other method reads, and keeps the raw XML. Line
 * breaks and tabs are stored as marker words with id -1 and text "\r\n" or "\t", and the renderers
 * recognise them by that text. Render methods emit "<color=#...>" tags, TMP links or HTML anchors
 * keyed by word id. Dispose nulls the list, after which no list-reading method can run.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace Welnomex.SpeechScoring.TextAudio {
    /// <summary>
    /// One instance holds one document. Each parse replaces the paragraph list and the raw XML. The
    /// font fields change only when the new XML carries a "text" element.
    /// </summary>
    public class VTextAudio:IDisposable {
        //***********
        //** Const ***
        //***********
        const string cBlue = "0000FF"; // color for word
        /// <summary>
        /// Six-digit hex values placed into "&lt;color=#...&gt;" tags. Green marks range words in
        /// the color renderers; with an audio sample, only those whose start playback has already
        /// passed.
        /// </summary>
        const string cGreen = "00AA00"; // color for word
        const string cRed = "FF0000"; // color for word
        const string cBlack = "000000"; // color for word
        /// <summary>
        /// Neutral color. It wraps words missing from parsWords in vmGetColorString(parsWords,
        /// ...), blank-variant words in the paragraph renderers, and the highlighted range in the
        /// TMP page renderer.
        /// </summary>
        const string cBlackHTML = "000000"; // color for word
        /// <summary>
        /// Grey wraps the whole output of the range and audio renderers. Words below startID get no
        /// tag of their own, so they show in this outer grey.
        /// </summary>
        const string cGrey = "555555"; // color for word

        //***********
        //** Field ***
        //***********
        string m_description = string.Empty;
        /// <summary>
        /// The document model. Each parse replaces it, vpTextPages can swap it, and Dispose sets it
        /// to null. Positions in this list are the paragraph, dialog and page numbers taken by the
        /// index-based methods.
        /// </summary>
        private List<VTextAudioParagraph> m_textParagraphs = new List<VTextAudioParagraph>();
        /// <summary>
        /// Raw XML of the last parse, kept only so vpXmlNode_w can re-read it. It stays empty until
        /// a parse runs.
        /// </summary>
        string m_xml = string.Empty;
        /// <summary>
        /// These three keep their defaults until a "text" element sets them. A missing attribute
        /// resets its field to the same default; a missing element leaves the values from the
        /// previous parse.
        /// </summary>
        int m_fontSize = 20;
        string m_fontName = "arial";
        int m_width = 802;

        /// <summary>
        /// When true, the whole-text renderers add "\r\n" between paragraphs. The parser already
        /// starts every paragraph after the first with a "\r\n" marker, so true gives a blank line
        /// between paragraphs and false gives a single line break.
        /// </summary>
        bool m_isShowExtraLinesOnParagraph = true;
        /// <summary>
        /// When true, words whose style is "header" get an extra &lt;b&gt; pair nested inside any
        /// italic and bold tags.
        /// </summary>
        bool m_isShowHeaderBold = false;

        //***************
        //** PROPERTY ***
        //***************
        public string vpDescription {
            get { return m_description; }
            set { m_description = value; }
        }

        public bool vpIsShowHeaderBold {
            get { return m_isShowHeaderBold; }
            set { m_isShowHeaderBold = value; }
        }

       public bool vpIsShowExtraLinesOnParagraph {
            get { return m_isShowExtraLinesOnParagraph; }
            set { m_isShowExtraLinesOnParagraph = value; }
        }

        public int vpWidth {
            get { return m_width; }
            set { m_width = value; }
        }

        public string vpFontName {
            get { return m_fontName; }
            set { m_fontName = value; }
        }

        public int vpFontSize {
            get { return m_fontSize; }
            set { m_fontSize = value; }
        }

        /// <summary>
        /// Setting this swaps the model without touching m_xml. vpXmlNode_w then still reflects the
        /// last parsed XML rather than the new list.
        /// </summary>
        public List<VTextAudioParagraph> vpTextPages {
            get { return m_textParagraphs; }
            set { m_textParagraphs = value; }
        }
        /// <summary>
        /// Create data from XMLstring
        /// </summary>
        /// <param name="description"></param>
        /// <param name="xml"></param>
        ///    <body size="20" font="arial" width="802">
        ///        <p actor_id="онегин">
        ///            <w start_audio="29930" end_audio="30253" id="1" variants=" " bold="False" italic="False" underline="False">Мой</w>
        ///            <w start_audio="30262" end_audio="30621" id="2" variants=" " bold="False" italic="False" underline="False">дядя</w>
        ///            <w start_audio="30634" end_audio="30885" id="3" variants=" " bold="False" italic="False" underline="False">самых</w>
        ///            <w start_audio="30899" end_audio="31276" id="4" variants=" " bold="False" italic="False" underline="False">честных</w>
        ///            <w start_audio="31292" end_audio="31670" id="5" variants=" " bold="False" italic="False" underline="False">правил,</w>
        ///            <w start_audio="31699" end_audio="32170" id="6" variants=" " bold="False" italic="False" underline="False">Когда</w>
        ///            <w start_audio="32178" end_audio="32436" id="7" variants=" " bold="False" italic="False" underline="False">не</w>
        ///            <w start_audio="32448" end_audio="32698" id="8" variants=" " bold="False" italic="False" underline="False">в</w>
        ///            <w start_audio="32711" end_audio="33253" id="9" variants=" " bold="False" italic="False" underline="False">шутку</w>
        ///            <w start_audio="33270" end_audio="33451" id="10" variants=" " bold="False" italic="False" underline="False">занемог,</w>
        ///            <w start_audio="33477" end_audio="33737" id="11" variants=" " bold="False" italic="False" underline="False">Он</w>
        ///            <w start_audio="33755" end_audio="34136" id="12" variants=" " bold="False" italic="False" underline="False">уважать</w>
        ///            <w start_audio="34150" end_audio="34802" id="13" variants=" " bold="False" italic="False" underline="False">себя</w>
        ///            <w start_audio="34828" end_audio="35146" id="14" variants=" " bold="False" italic="False" underline="False">заставил</w>
        ///            <w start_audio="35176" end_audio="35837" id="15" variants=" " bold="False" italic="False" underline="False">И</w>
        ///            <w start_audio="35854" end_audio="36386" id="16" variants=" " bold="False" italic="False" underline="False">лучше</w>
        ///            <w start_audio="36408" end_audio="36728" id="17" variants=" " bold="False" italic="False" underline="False">выдумать</w>
        ///            <w start_audio="36749" end_audio="36816" id="18" variants=" " bold="False" italic="False" underline="False">не</w>
        ///            <w start_audio="36944" end_audio="37237" id="19" variants="—" bold="False" italic="False" underline="False">могъ.</w>
        ///        </p>
        ///    </body>
        public void vmCreateFromXMLString(string description, string xml) {
            // The description is stored before parsing, so it stays changed even if the XML then
            // fails to load.
            m_description = description;
            vmCreateFromXMLString(xml);
        }

        /// <summary>
        /// Re-parses the stored XML on every read and selects every "w" element at any depth,
        /// including ones outside "p" elements. Returns null when nothing has been parsed. The
        /// nodes belong to a fresh XmlDocument, so editing them does not change m_textParagraphs.
        /// </summary>
        public XmlNodeList vpXmlNode_w {
            get {
                if(m_xml == string.Empty) return null;
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(m_xml);
                XmlNodeList list = doc.SelectNodes("//w");
                return list;
            }
        }

        /// <summary>
        /// Returns positions in m_textParagraphs, usable as the index for vmGetDialogText or
        /// vmGetDialogColorString, or as the page for vmGetColorStringPageTMP. Example: paragraphs
        /// with actors A, B, A and none give [0, 2] for A. An empty actorID matches nothing,
        /// because paragraphs with empty ids are skipped.
        /// </summary>
        public List<int> vmGetIndexDialogByActorsID(string actorID) {
            List<int> keys = new List<int>();
            int index = 0;
            foreach(VTextAudioParagraph paragraph in m_textParagraphs) {
                if(!string.IsNullOrEmpty(paragraph.vpActorId) && paragraph.vpActorId == actorID) {
                    keys.Add(index);
                }
                index++;
            }
            return keys;
        }

        /// <summary>
        /// Get all actorsID
        /// </summary>
        /// <returns></returns>
        public List<string> vmGetAllActorsID() {
            // Distinct actor ids in order of first appearance. The parser stores paragraphs
            // without actor_id with an empty id, and these are skipped. Example: A, B, A gives [A,
            // B].
            List<string> keys = new List<string>();
            foreach(VTextAudioParagraph paragraph in m_textParagraphs) {
                if(string.IsNullOrEmpty(paragraph.vpActorId)) {
                    continue;
                }
                string key = paragraph.vpActorId;
                if(!keys.Contains(key)) {
                    keys.Add(key);
                }
            }
            return keys;
        }

        /// <summary>
        /// Получить список последовательных актёров участвующих в диалоге
        /// </summary>
        /// <returns></returns>
        public List<string> vmGetSequenceActorsID() {
            // Uses the same filter as vmGetAllActorsID but keeps repeats, one entry per paragraph
            // with an actor. So A, B, A gives [A, B, A]: the order of turns.
            List<string> keys = new List<string>();
            foreach(VTextAudioParagraph paragraph in m_textParagraphs) {
                if(string.IsNullOrEmpty(paragraph.vpActorId)) {
                    continue;
                }
                string key = paragraph.vpActorId;
                keys.Add(key);
            }
            return keys;
        }

        /// <summary>
        /// GetDialogs for unity
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public List<string> vmGetDialogsText(VTypeString type) {
            // One entry per paragraph, including paragraphs with no actor. List positions
            // therefore match m_textParagraphs indexes and the values from
            // vmGetIndexDialogByActorsID.
            List<string> dialogsText = new List<string>();
            string paragraph;
            foreach(VTextAudioParagraph pars in m_textParagraphs) {
                paragraph = vmGetStringParagraph(pars, type);
                dialogsText.Add(paragraph);
            }
            return dialogsText;
        }

        /// <summary>
        /// Renders a paragraph passed in directly through vmGetStringParagraph; it need not come
        /// from this instance's list.
        /// </summary>
        public string vmGetDialogText(VTextAudioParagraph paragraph, VTypeString type) {
            string text = vmGetStringParagraph(paragraph, type);
            return text;
        }

        /// <summary>
        /// Single-paragraph form of vmGetColorString(audioSample, startID, endID, type). An
        /// audioSample of 0 returns the uncoloured vmGetDialogText, which gives empty for an index
        /// past the end. Any other audioSample reads m_textParagraphs[index] directly, so index
        /// must then be in range. Unlike the whole-text form, it adds no paragraph separator.
        /// </summary>
        public string vmGetDialogColorString(int index, int audioSample, int startID, int endID, VTypeString type) {
            if(audioSample == 0) {
                return vmGetDialogText(index, type);
            }
            // An endID of -1 means no upper bound, approximated by 10000: every id up to 10000
            // counts as in range.
            if(endID == -1) endID = 10000;
            StringBuilder sb = new StringBuilder();
            // Opens the outer grey wrapper, which is closed after the loop. Any word left without
            // a color of its own shows in this grey.
            sb.Append(string.Format("<color=#{0}>", cGrey));
            VTextAudioParagraph paragraph = m_textParagraphs[index];

            foreach(VTextAudioSentence sentence in paragraph.vpTextSentences) {
                foreach(VTextAudioSentenceWord word in sentence.vpTextSentenceWords) {
                    if(word.vpText != "\r\n" && word.vpText != "\t") {
                        string t_place = string.Empty; // text of audioPlace 
                        string link = string.Empty; // text of audioPlace 
                        // Range words turn green once playback passes their start. Example: with
                        // audioSample 32000 and non-blank variants, a word starting at 31699 is
                        // green and one starting at 32178 stays grey. A null variant counts as
                        // non-blank here; an empty or single-space variant gives grey. Ids below
                        // startID get no tag.
                        if(word.vpId >= startID && word.vpId <= endID) {
                            if(word.vpVariants != null && (word.vpVariants == string.Empty || word.vpVariants == " ")) {
                                link = string.Format("<color=#{0}>", cGrey);
                            } else {
                                // The test is strict, so a word starting exactly at audioSample is
                                // still grey.
                                if(audioSample > word.vpStartAudio) {
                                    link = string.Format("<color=#{0}>", cGreen);
                                } else {
                                    link = string.Format("<color=#{0}>", cGrey);
                                }
                            }
                        } else if(word.vpId > endID) {
                            link = string.Format("<color=#{0}>", cGrey);
                        }
                        // The color tag opens before the style tags and closes after the trailing
                        // space, so all tags nest properly.
                        if(link != string.Empty) t_place += link;

                        // Tags open in the order italic, bold, header bold and close in reverse,
                        // so the output stays well nested.
                        t_place += word.vpItalic ? "<i>" : string.Empty;
                        t_place += word.vpBold ? "<b>" : string.Empty;
                        t_place += (word.vpStyle == "header" && m_isShowHeaderBold) ? "<b>" : string.Empty;
                        t_place += word.vpText;
                        t_place += (word.vpStyle == "header" && m_isShowHeaderBold) ? "</b>" : string.Empty;
                        t_place += word.vpBold ? "</b>" : string.Empty;
                        t_place += word.vpItalic ? "</i>" : string.Empty;
                        // The trailing space sits inside the tags, so it takes the word's color
                        // and link.
                        t_place += (word.vpSpace) ? " " : "";

                        if(link != string.Empty) t_place += "</color>";
                        // A word with an empty or single-space variant is replaced by plain grey
                        // text, which drops its style tags, trailing space and link. Every other
                        // word is wrapped in a TMP link or HTML anchor named by its id, which maps
                        // a click back to the word.
                        if(word.vpVariants != null &&
                                (word.vpVariants == string.Empty || word.vpVariants == " ")) {
                            t_place = string.Format("<color=#{0}>{1}</color>", cGrey, word.vpText);
                        } else {
                            if(type == VTypeString.TMP)
                                t_place = string.Format("<link=\"{0}\">{1}</link>", word.vpId, t_place);
                            else if(type == VTypeString.HyperText)
                                t_place = string.Format("<a name=\"{0}\">{1}</a>", word.vpId, t_place);
                            else
                                t_place = string.Format("<a name=\"{0}\">{1}</a>", word.vpId, t_place);
                        }
                        sb.Append(t_place);
                    } else {
                        // Tab markers become four grey spaces; "\r\n" markers are copied
                        // unchanged.
                        if(word.vpText == "\t")
                            sb.Append(string.Format("<color=#{0}>    </color>", cGrey));
                        else
                            sb.Append(word.vpText);
                    }
                }
            }
            sb.Append("</color>");
            return sb.ToString();
        }

        /// <summary>
        /// An index past the end returns empty; a negative index throws from the list indexer.
        /// </summary>
        public string vmGetDialogText(int index, VTypeString type) {
            if(index >= m_textParagraphs.Count) {
                return string.Empty;
            }
            VTextAudioParagraph paragraph = m_textParagraphs[index];
            string paragraphText = vmGetStringParagraph(paragraph, type);
            return paragraphText;
        }

        /// <summary>
        /// dialogNumber is zero-based and counts only this actor's paragraphs. Returns null when
        /// the actor has no paragraphs or dialogNumber is too large; a negative dialogNumber
        /// throws.
        /// </summary>
        public string vmGetActorText(string actorID, int dialogNumber, VTypeString type) {
            List<VTextAudioParagraph> paragraphs = m_textParagraphs.FindAll(x => x.vpActorId == actorID);
            if(paragraphs == null || paragraphs.Count == 0) return null;
            string currentParagraph = null;
            if(dialogNumber < paragraphs.Count) {
                currentParagraph = vmGetStringParagraph(paragraphs[dialogNumber], type);
            }
            return currentParagraph;
        }

        /// <summary>
        /// Returns null, not an empty list, when the actor has no paragraphs, so callers must check
        /// for null.
        /// </summary>
        public List<string> vmGetActorText(string actorID, VTypeString type) {
            List<VTextAudioParagraph> paragraphs = m_textParagraphs.FindAll(x => x.vpActorId == actorID);
            if(paragraphs == null || paragraphs.Count == 0) return null;
            List<string> dialogsText = new List<string>();
            foreach(VTextAudioParagraph paragraph in paragraphs) {
                dialogsText.Add(vmGetStringParagraph(paragraph, type));
            }
            return dialogsText;
        }

        /// <summary>
        /// Recognition string for the first paragraph of actorID only, since Find stops at the
        /// first match. It is built the same way as vmGetStringForRecognizeAdv. Returns empty when
        /// the actor has no paragraph.
        /// </summary>
        private string vmGetStringForRecognizeActorAdv(string actorID, int startID, int endID) {
            VTextAudioParagraph paragraph = m_textParagraphs.Find(x => x.vpActorId == actorID);
            if(paragraph == null) return string.Empty;
            StringBuilder sb = new StringBuilder();
            int index2 = 0;
            int countOpenBracket = 0;
            foreach(VTextAudioSentence sentence in paragraph.vpTextSentences) {
                foreach(VTextAudioSentenceWord word in sentence.vpTextSentenceWords) {
                    // The id range filters only when both startID and endID differ from -1. A -1
                    // in either bound turns filtering off entirely.
                    if((word.vpId < startID || word.vpId > endID) && startID != -1 && endID != -1) {
                        continue;
                    }
                    if(word.vpText != "\r\n" && word.vpText != "\t") {
                        // A variant that trims to nothing removes the word from the string. With
                        // variants=" " on every word, as in the sample shown on
                        // vmCreateFromXMLString(description, xml), the result is empty. A null
                        // variant falls back to the word text.
                        if(word.vpVariants != null) {
                            string check = word.vpVariants.Trim(' ');
                            if(check.Length == 0) {// пустой вариант в этом слове не пишем в строку
                                continue;
                            }
                        }
                        // Each word adds its variant, or its text when variants is null, followed
                        // by a space. A text of a single space would give two spaces; these are
                        // collapsed to one, and a bare space never opens a group.
                        string wordOrVariant = (word.vpVariants == null) ? word.vpText + " " : word.vpVariants + " ";
                        if(wordOrVariant == "  ") wordOrVariant = " ";
                        // From the second word on, each word opens a "?(" group that closes only
                        // at the end, so the groups nest. Trace for a, b, c: "a ", then "a ?(b ",
                        // then "a ?(b ?(c ". index2 drops to 0 and rises straight back to 1, so
                        // the test holds for every later word.
                        if(index2 > 0 && wordOrVariant != " ") {
                            index2 = 0;
                            sb.Append("?(");
                            countOpenBracket++;
                        }
                        index2++;
                        sb.Append(wordOrVariant);
                    }
                }
            }
            // Closes every group opened above, so the brackets always balance. In the trace, two
            // ")" give "a ?(b ?(c ))".
            for(int i = 0; i < countOpenBracket; i++) sb.Append(")");
            return sb.ToString();
        }

        /// <summary>
        /// Normalises a word for dictionary lookup. It removes the listed punctuation anywhere in
        /// the word, lowercases, trims, then strips at most one leading or trailing '.', '-', '–'
        /// or apostrophe, in a fixed order. Example: "Rules," becomes "rules". Order matters:
        /// "word.'" loses its apostrophe only after the '.' check has run, so it returns "word.".
        /// Empty input returns empty.
        /// </summary>
        private string vmClearWordText(string word) {
            string pattern = "[()—;,?!…:”“\"]";
            string newWord = Regex.Replace(word, pattern, "").ToLower().Trim();
            if(newWord.StartsWith(".")) {
                newWord = newWord.replaceFirst(".", "");
            }

            if(newWord.EndsWith(".")) {
                newWord = newWord.Substring(0, newWord.Length - 1);
            }

            if(newWord.StartsWith("-")) {
                newWord = newWord.replaceFirst("-", "");
            }

            if(newWord.EndsWith("-")) {
                newWord = newWord.Substring(0, newWord.Length - 1);
            }

            if(newWord.StartsWith("–")) {
                newWord = newWord.replaceFirst("–", "");
            }

            if(newWord.StartsWith("'")) {
                newWord = newWord.replaceFirst("'", "");
            }

            if(newWord.EndsWith("'")) {
                newWord = newWord.Substring(0, newWord.Length - 1);
            }

            if(newWord.EndsWith("–")) {
                newWord = newWord.Substring(0, newWord.Length - 1);
            }
            return newWord;    
        }

        /// <summary>
        /// Length in samples from the start of the text to the end of the numberWord-th word,
        /// counted from 1 over words with an id other than -1. start comes from the first such word
        /// with a non-zero start. With the sample, numberWord 3 gives 30885 - 29930 = 955. A
        /// numberWord of 0 or 1 stops at the first word; a value above the word count covers the
        /// whole text.
        /// </summary>
        public int vmSamplesOfText(int numberWord) {
            if(m_textParagraphs.Count == 0) return 0;
            int start = 0;
            int end = 0;
            int nWord = 0;
            bool wordFind = false;
            foreach(VTextAudioParagraph paragraph in m_textParagraphs) {
                foreach(VTextAudioSentence sentence in paragraph.vpTextSentences) {
                    foreach(VTextAudioSentenceWord word in sentence.vpTextSentenceWords) {
                        if(start == 0 && word.vpId != -1) start = word.vpStartAudio;
                        if(word.vpId != -1) {
                            end = word.vpEndAudio;
                            nWord++;
                            // Once the word is reached, the three breaks leave all the nested
                            // loops, and end holds that word's end sample.
                            if(nWord >= numberWord) {
                                wordFind = true; 
                                break;
                            }
                        }
                    }
                    if(wordFind) {
                        break;
                    }
                }
                if(wordFind) {
                    break;
                }
            }
            return end - start;
        }

        /// <summary>
        /// Время звучания всего текста в сэмплах
        /// </summary>
        /// <returns></returns>
        public int vmSamplesOfText() {
            // Whole-text length in samples: the end of the last word with an id, minus the first
            // non-zero start. With the sample, 37237 - 29930 = 7307. Markers are skipped because
            // their id is -1. An empty list, or one without such words, gives 0.
            if(m_textParagraphs.Count == 0) return 0;
            int start = 0;
            int end = 0;
            foreach(VTextAudioParagraph paragraph in m_textParagraphs) {
                foreach(VTextAudioSentence sentence in paragraph.vpTextSentences) {
                    foreach(VTextAudioSentenceWord word in sentence.vpTextSentenceWords) {
                        if(start == 0 && word.vpId != -1) start = word.vpStartAudio;
                        if(word.vpId != -1) end = word.vpEndAudio;
                    }
                }
            }
            return end - start;
        }

        /// <summary>
        /// Create data from XMLstring
        /// </summary>
        /// <param name="xml"></param>
        public void vmCreateFromXMLString(string xml) {
            // The list is replaced and the raw XML stored before LoadXml runs. Malformed XML
            // therefore throws an XmlException after the old paragraphs are gone, and leaves m_xml
            // holding the rejected text.
            m_textParagraphs = new List<VTextAudioParagraph>();
            m_xml = xml;

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);

            // Font settings come from elements named "text" anywhere in the document; with
            // several, the last one wins. int.Parse throws on a non-numeric size or width.
            XmlNodeList allText = doc.GetElementsByTagName("text");
            foreach(XmlNode node in allText) {
                XmlAttribute aSize = node.Attributes["size"];
                m_fontSize = aSize != null ? int.Parse(aSize.Value) : 20;

                XmlAttribute aFont = node.Attributes["font"];
                m_fontName = aFont != null ? aFont.Value : "arial";

                XmlAttribute aWidth = node.Attributes["width"];
                m_width = aWidth != null ? int.Parse(aWidth.Value) : 802;
            }
            // Every "p" element at any depth becomes a paragraph, in document order. A missing
            // descr or actor_id becomes an empty string.
            XmlNodeList list = doc.GetElementsByTagName("p");
            foreach(XmlNode element in list) {
                VTextAudioParagraph paragraph = new VTextAudioParagraph();
                XmlAttribute aDescr = element.Attributes["descr"];
                paragraph.vpDescription = aDescr != null ? aDescr.Value : "";
                XmlAttribute aActor_id = element.Attributes["actor_id"];
                paragraph.vpActorId = aActor_id != null ? aActor_id.Value : "";
                m_textParagraphs.Add(paragraph);

                bool firstParagraph = true;
                // Each child of a paragraph becomes one sentence, with start and end samples from
                // its own attributes, or 0 when they are absent.
                foreach(XmlNode childnode in element.ChildNodes) {
                    int start = 0;
                    if(childnode.Attributes["start_audio"] != null)
                        start = Convert.ToInt32(childnode.Attributes["start_audio"].Value);
                    int end = 0;
                    if(childnode.Attributes["end_audio"] != null)
                        end = Convert.ToInt32(childnode.Attributes["end_audio"].Value);
                    VTextAudioSentence sentence = new VTextAudioSentence(start, end);
                    paragraph.vpTextSentences.Add(sentence);
                    // Every paragraph but the first gets a "\r\n" marker at the head of its first
                    // sentence, so the renderers start it on a new line. A paragraph without
                    // children gets no marker.
                    if(firstParagraph && list[0] != element) {
                        sentence.vpTextSentenceWords.Add(
                            new VTextAudioSentenceWord(-1, -1, -1, "\r\n", string.Empty, string.Empty, false, string.Empty, false, false, string.Empty));
                        firstParagraph = false;
                    }

                    // A word placed directly in a paragraph, as in the layout shown on
                    // vmCreateFromXMLString(description, xml), is a sentence of that one word.
                    foreach(XmlNode node in childnode.Name == "w" ? new XmlNode[] { childnode } : (System.Collections.IEnumerable)childnode.ChildNodes) {

                        // A "pb" child adds nothing, "br" and "tab" add marker words, and every
                        // other child is read as a word.
                        if(node.Name == "pb") {
                        } else if(node.Name == "br") {
                            // This marker has the same shape as the paragraph-start marker, so the
                            // renderers cannot tell an explicit break from a paragraph break.
                            sentence.vpTextSentenceWords.Add(new VTextAudioSentenceWord(-1, -1, -1, "\r\n", string.Empty, string.Empty, false, string.Empty, false, false, string.Empty));
                        } else if(node.Name == "tab") {
                            sentence.vpTextSentenceWords.Add(new VTextAudioSentenceWord(-1, -1, -1, "\t", string.Empty, string.Empty, false, string.Empty, false, false, string.Empty));
                        } else {

                            int wordStart = 0;
                            if(node.Attributes["start_audio"] != null)
                                wordStart = Convert.ToInt32(node.Attributes["start_audio"].Value);
                            int wordEnd = 0;
                            if(node.Attributes["end_audio"] != null)
                                wordEnd = Convert.ToInt32(node.Attributes["end_audio"].Value);
                            // A word without an id gets -1, the same as a marker. The id lookups
                            // and the sample methods therefore skip it. Convert.ToInt32 and
                            // bool.Parse throw on malformed values, which stops the parse partway
                            // through.
                            int id = node.Attributes["id"] == null ? -1 : Convert.ToInt32(node.Attributes["id"].Value);
                            // InnerText also includes the text of any elements nested inside the
                            // word.
                            string wordText = node.InnerText;
                            // A missing attribute (null) and a blank value behave differently
                            // downstream. With null, recognition uses the word text and the
                            // renderers add a link. With "" or " ", the word is left out of
                            // recognition strings and rendered as plain text.
                            string variants = node.Attributes["variants"] == null ? null : node.Attributes["variants"].Value;
                            string dictText = node.Attributes["dict_text"] == null ? null : node.Attributes["dict_text"].Value;
                            string image = node.Attributes["image"] == null ? string.Empty : node.Attributes["image"].Value;
                            // Defaults when an attribute is absent: image empty, space true, bold
                            // and italic false, dict_text and style null.
                            bool space = node.Attributes["space"] == null ? true : bool.Parse(node.Attributes["space"].Value);
                            bool bold = node.Attributes["bold"] == null ? false : bool.Parse(node.Attributes["bold"].Value);
                            bool italic = node.Attributes["italic"] == null ? false : bool.Parse(node.Attributes["italic"].Value);
                            string rggname = node.Attributes["rg_gname"] == null ? null : node.Attributes["rg_gname"].Value;
                            string rgtext = node.Attributes["rg_text"] == null ? null : node.Attributes["rg_text"].Value;
                            string style = node.Attributes["style"] == null ? null : node.Attributes["style"].Value;
                            VTextAudioSentenceWord wordRecognize = new VTextAudioSentenceWord(wordStart, wordEnd, id, wordText, variants, dictText, space, image, bold, italic, style);
                            wordRecognize.vpRggname = rggname;
                            wordRecognize.vpRgtext = rgtext;

                            sentence.vpTextSentenceWords.Add(wordRecognize);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same as vmCreateFromXMLString(description, xml) but reads the XML from a file. The
        /// description is set even if reading the file then fails.
        /// </summary>
        public void VCreateFromXMLFile(string description, string fileName) {
            m_description = description;
            VCreateFromXMLFile(fileName);
        }

        /// <summary>
        /// Create data from XMLFile(fileName)
        /// </summary>
        /// <param name="fileName"></param>
        public void VCreateFromXMLFile(string fileName) {
            // File.ReadAllText honours a byte-order mark and otherwise decodes as UTF-8. A missing
            // file throws before the current model is touched.
            string xml = File.ReadAllText(fileName);
            vmCreateFromXMLString(xml);
        }

        /// <summary>
        /// GetString with indication of words by ID:parsWords.ID 
        /// </summary>
        /// <param name="parsWords">ID and text of the words</param>
        /// <param name="type">Enum VTypeString</param>
        /// <returns>string</returns>
        public string vmGetColorString(SortedDictionary<int, string> parsWords, VTypeString type) {
            // Whole text in which each word whose id is a key in parsWords shows the dictionary
            // string instead of its own text, with no color tag. All other words are wrapped in
            // black. Dictionary strings are inserted as given, so any markup they carry is passed
            // through.
            StringBuilder sb = new StringBuilder();
            foreach(VTextAudioParagraph paragraph in m_textParagraphs) {
                foreach(VTextAudioSentence sentence in paragraph.vpTextSentences) {
                    foreach(VTextAudioSentenceWord word in sentence.vpTextSentenceWords) {
                        if(word.vpText != "\r\n" && word.vpText != "\t") {
                            string t_place = string.Empty; // text of audioPlace 
                            if(parsWords.ContainsKey(word.vpId)) {
                                t_place += word.vpItalic ? "<i>" : string.Empty;
                                t_place += word.vpBold ? "<b>" : string.Empty;
                                t_place += (word.vpStyle == "header" && m_isShowHeaderBold) ? "<b>" : string.Empty;
                                t_place += parsWords[word.vpId];
                                t_place += (word.vpStyle == "header" && m_isShowHeaderBold) ? "</b>" : string.Empty;
                                t_place += word.vpBold ? "</b>" : string.Empty;
                                t_place += word.vpItalic ? "</i>" : string.Empty;
                                t_place += (word.vpSpace) ? " " : "";
                            } else {
                                t_place += string.Format("<color=#{0}>", cBlackHTML);
                                t_place += word.vpItalic ? "<i>" : string.Empty;
                                t_place += word.vpBold ? "<b>" : string.Empty;
                                t_place += (word.vpStyle == "header" && m_isShowHeaderBold) ? "<b>" : string.Empty;
                                t_place += word.vpText;
                                t_place += (word.vpStyle == "header" && m_isShowHeaderBold) ? "</b>" : string.Empty;
                                t_place += word.vpBold ? "</b>" : string.Empty;
                                t_place += word.vpItalic ? "</i>" : string.Empty;
                                t_place += (word.vpSpace) ? " " : "";
                                t_place += "</color>";
                            }

                            // Blank-variant words override both branches with plain black text, so
                            // a replacement supplied in parsWords for such a word is never shown.
                            if(word.vpVariants != null &&
                                (word.vpVariants == string.Empty || word.vpVariants == " ")) {
                                t_place = string.Format("<color=#{0}>{1}</color>", cBlackHTML, word.vpText);
                            } else {
                                if(type == VTypeString.TMP)
                                    t_place = string.Format("<link=\"{0}\">{1}</link>", word.vpId, t_place);
                                else if(type == VTypeString.HyperText)
                                    t_place = string.Format("<a name=\"{0}\">{1}</a>", word.vpId, t_place);
                                else
                                    t_place = string.Format("<a name=\"{0}\">{1}</a>", word.vpId, t_place);
                            }
                            sb.Append(t_place);
                        } else {
                            // Tab markers become four black spaces; "\r\n" markers are copied
                            // unchanged.
                            if(word.vpText == "\t")
                                sb.Append("<color=#000000>    </color>");
                            else
                                sb.Append(word.vpText);
                        }
                    }
                }
                // The separator follows every paragraph except the last one, found by reference
                // comparison. It adds to the "\r\n" marker the parser put at the start of the next
                // paragraph.
                if(m_textParagraphs[m_textParagraphs.Count - 1] != paragraph) {
                    if(m_isShowExtraLinesOnParagraph)
                        sb.Append("\r\n");
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Recognition string for the whole document. It uses the same word choice and "?(" nesting
        /// as vmGetStringForRecognizeAdv, with no id filter.
        /// </summary>
        public string vmGetStringForRecognize() {
            StringBuilder sb = new StringBuilder();
            int index2 = 0;
            int countOpenBracket = 0;
            foreach(VTextAudioParagraph paragraph in m_textParagraphs) {
                foreach(VTextAudioSentence sentence in paragraph.vpTextSentences) {
                    foreach(VTextAudioSentenceWord word in sentence.vpTextSentenceWords) {
                        if(word.vpText != "\r\n" && word.vpText != "\t") {
                            if(word.vpVariants != null) {
                                string check = word.vpVariants.Trim(' ');
                                if(check.Length == 0) {// пустой вариант в этом слове не пишем в строку
                                    continue;
                                }
                            }
                            string wordOrVariant = (word.vpVariants == null) ? word.vpText + " " : word.vpVariants + " ";
                            if(wordOrVariant == "  ") wordOrVariant = " ";
                            if(index2 > 0 && wordOrVariant != " ") {
                                index2 = 0;
                                sb.Append("?(");
                                countOpenBracket++;
                            }
                            index2++;
                            sb.Append(wordOrVariant);
                        }
                    }
                }
            }
            for(int i = 0; i < countOpenBracket; i++) sb.Append(")");
            return sb.ToString();
        }
        /// <summary>
        /// Same as vmGetStringForRecognize, restricted to ids in [startID, endID] when neither
        /// bound is -1. Example: bounds 3 and 5 over ids 1 to 19 give the variants or texts of
        /// words 3, 4 and 5 as "w3 ?(w4 ?(w5 ))".
        /// </summary>
        public string vmGetStringForRecognizeAdv(int startID, int endID) {
            StringBuilder sb = new StringBuilder();
            int index2 = 0;
            int countOpenBracket = 0;
            foreach(VTextAudioParagraph paragraph in m_textParagraphs) {
                foreach(VTextAudioSentence sentence in paragraph.vpTextSentences) {
                    foreach(VTextAudioSentenceWord word in sentence.vpTextSentenceWords) {
                        // Markers and words with id -1 fall outside any range whose startID is 0
                        // or more, so they are skipped while the filter is on.
                        if((word.vpId < startID || word.vpId > endID) && startID != -1 && endID != -1) {
                            continue;
                        }
                        if(word.vpText != "\r\n" && word.vpText != "\t") {
                            if(word.vpVariants != null) {
                                string check = word.vpVariants.Trim(' ');
                                if(check.Length == 0) {// пустой вариант в этом слове не пишем в строку
                                    continue;
                                }
                            }
                            string wordOrVariant = (word.vpVariants == null) ? word.vpText + " " : word.vpVariants + " ";
                            if(wordOrVariant == "  ") wordOrVariant = " ";
                            if(index2 > 0 && wordOrVariant != " ") {
                                index2 = 0;
                                sb.Append("?(");
                                countOpenBracket++;
                            }
                            index2++;
                            sb.Append(wordOrVariant);
                        }
                    }
                }
            }
            for(int i = 0; i < countOpenBracket; i++) sb.Append(")");
            return sb.ToString();
        }

        /// <summary>
        /// Flat variant-or-text list with one space after each word and no nesting. Blank variants
        /// are kept, so a variant " " contributes two spaces.
        /// </summary>
        public string vmGetStringForRecognizeSimple() {
            StringBuilder sb = new StringBuilder();
            foreach(VTextAudioParagraph paragraph in m_textParagraphs) {
                foreach(VTextAudioSentence sentence in paragraph.vpTextSentences) {
                    foreach(VTextAudioSentenceWord word in sentence.vpTextSentenceWords) {
                        if(word.vpText != "\r\n" && word.vpText != "\t") {
                            sb.Append((word.vpVariants == null) ? word.vpText + " " : word.vpVariants + " ");
                        }
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// HTML version: each word becomes an anchor whose href is its id, with "&amp;nbsp;"
        /// standing in for its space. Highlighted words get the literal text "[0000FF]" in front,
        /// not a tag.
        /// </summary>
        public string vmGetStringHTML(int startID, int endID) {
            StringBuilder sb = new StringBuilder();

            foreach(VTextAudioParagraph paragraph in m_textParagraphs) {
                foreach(VTextAudioSentence sentence in paragraph.vpTextSentences) {
                    foreach(VTextAudioSentenceWord word in sentence.vpTextSentenceWords) {
                        if(word.vpText != "\r\n" && word.vpText != "\t") {
                            string t_place = string.Empty; // text of audioPlace 
                            t_place += string.Format("<a href='{0}'>", word.vpId);
                            // With startID <= endID this is the inclusive range. The equality
                            // tests matter when startID > endID: then only those two ids are
                            // highlighted, so 5 and 3 highlight ids 3 and 5 only.
                            if((word.vpId >= startID && word.vpId <= endID)
                                || word.vpId == startID
                                || word.vpId == endID) {
                                t_place += "[" + cBlue + "]" + word.vpText + (word.vpSpace ? "&nbsp;" : "");
                            } else {
                                t_place += word.vpText + (word.vpSpace ? "&nbsp;" : "");
                            }
                            t_place += "</a>";
                            sb.Append(t_place);
                        } else if(word.vpText == "\t") {
                            string t_place = string.Empty;
                            t_place += "&nbsp;&nbsp;&nbsp;&nbsp;";
                            sb.Append(t_place);
                        } else {
                            string t_place = string.Empty;
                            // A "\r\n" marker becomes "<br>", or "<br><br>" when nothing has been
                            // written yet.
                            if(sb.Length == 0)
                                t_place += "<br><br>";
                            else
                                t_place += "<br>";
                            sb.Append(t_place);
                        }
                    }
                }
                // Every paragraph, the last included, ends with another "<br>", or two if the
                // output is still empty. Together with the parser's marker this gives two breaks
                // between paragraphs.
                if(sb.Length == 0)
                    sb.Append("<br><br>");
                else
                    sb.Append("<br>");
            }
            return sb.ToString();
        }

        /// <summary>
        /// GetStringParagraph for Unity (OLD)
        /// </summary>
        /// <param name="paragraph"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public string vmGetStringParagraph(VTextAudioParagraph paragraph, VTypeString type) {
            // Base renderer behind the dialog, actor and whole-text methods. Each word is wrapped
            // in italic, then bold, then header bold, with its trailing space inside the wrappers.
            // Blank-variant words become plain black text. Other words get a TMP link or HTML
            // anchor named by their id, except with VTypeString.Unity, which adds no wrapper.
            StringBuilder sb = new StringBuilder();
            foreach(VTextAudioSentence sentence in paragraph.vpTextSentences) {
                foreach(VTextAudioSentenceWord word in sentence.vpTextSentenceWords) {
                    if(word.vpText != "\r\n" && word.vpText != "\t") {
                        string t_place = string.Empty; // text of audioPlace 
                        t_place += word.vpItalic ? "<i>" : string.Empty;
                        t_place += word.vpBold ? "<b>" : string.Empty;
                        t_place += (word.vpStyle == "header" && m_isShowHeaderBold) ? "<b>" : string.Empty;
                        t_place += word.vpText;
                        t_place += (word.vpStyle == "header" && m_isShowHeaderBold) ? "</b>" : string.Empty;
                        t_place += word.vpBold ? "</b>" : string.Empty;
                        t_place += word.vpItalic ? "</i>" : string.Empty;
                        t_place += (word.vpSpace) ? " " : "";


                        if(word.vpVariants != null &&
                            (word.vpVariants == string.Empty || word.vpVariants == " ")) {
                            t_place = string.Format("<color=#{0}>{1}</color>", cBlackHTML, word.vpText);
                        } else {
                            if(type == VTypeString.TMP)
                                t_place = string.Format("<link=\"{0}\">{1}</link>", word.vpId, t_place);
                            else if(type == VTypeString.HyperText)
                                t_place = string.Format("<a name=\"{0}\">{1}</a>", word.vpId, t_place);
                            else if(type != VTypeString.Unity)
                                t_place = string.Format("<a name=\"{0}\">{1}</a>", word.vpId, t_place);
                        }
                        sb.Append(t_place);
                    } else {
                        // Tab markers become four black spaces. "\r\n" markers pass through, so
                        // each paragraph after the first begins with the parser's line break.
                        if(word.vpText == "\t")
                            sb.Append("<color=#000000>    </color>");
                        else
                            sb.Append(word.vpText);
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Get String for unity
        /// </summary>
        /// <returns></returns>
        public string vmGetString(VTypeString type) {
            // Joins vmGetStringParagraph output for every paragraph. The "\r\n" separator follows
            // every paragraph but the last, even when that paragraph rendered empty.
            StringBuilder sb = new StringBuilder();
            string paragraph;
            foreach(VTextAudioParagraph pars in m_textParagraphs) {
                paragraph = vmGetStringParagraph(pars, type);
                if(!string.IsNullOrEmpty(paragraph)) sb.Append(paragraph);
                if(m_textParagraphs[m_textParagraphs.Count - 1] != pars) {
                    if(m_isShowExtraLinesOnParagraph)
                        sb.Append("\r\n");
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// GetWords
        /// </summary>
        /// <returns>string</returns>
        public string vmGetWords(int count) {
            // The first count words as plain text, with markers kept in between; blank-variant
            // words count like any other. A count of 0 or less gives empty. Markers that follow
            // the last counted word in the same sentence are still appended.
            StringBuilder sb = new StringBuilder();
            int i = 0;
            foreach(VTextAudioParagraph paragraph in m_textParagraphs) {
                if(i >= count) {
                    break;
                }
                foreach(VTextAudioSentence sentence in paragraph.vpTextSentences) {
                    if(i >= count) {
                        break;
                    }
                    foreach(VTextAudioSentenceWord word in sentence.vpTextSentenceWords) {
                        if(word.vpText != "\r\n" && word.vpText != "\t") {
                            if(i < count) {
                                sb.Append(word.vpText + (word.vpSpace ? " " : ""));
                                i++;
                            } else {
                                break;
                            }
                        } else if(word.vpText == "\t") sb.Append("    ");
                        else {
                            sb.Append(word.vpText);
                        }
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// GetSentence
        /// </summary>
        /// <param name="paragraph">номер параграфа</param>
        /// <param name="sentences">номер предложения</param>
        /// <returns>string</returns>
        public string vmGetSentence(int paragraph, int sentences) {
            // Plain text of one sentence, chosen by zero-based paragraph and sentence index.
            // Indexes past the end give empty; negative ones throw. In the one-word-per-sentence
            // layout a sentence is a single w element. Sentence 0 of every paragraph after the
            // first starts with the parser's "\r\n" marker.
            StringBuilder sb = new StringBuilder();
            if(paragraph >= m_textParagraphs.Count ||
                sentences >= m_textParagraphs[paragraph].vpTextSentences.Count) {
                return string.Empty;
            }
            VTextAudioSentence sentence = m_textParagraphs[paragraph].vpTextSentences[sentences];
            foreach(VTextAudioSentenceWord word in sentence.vpTextSentenceWords) {
                if(word.vpText != "\r\n" && word.vpText != "\t") {
                    sb.Append(word.vpText + (word.vpSpace ? " " : ""));
                } else if(word.vpText == "\t") sb.Append("    ");
                else {
                    sb.Append(word.vpText);
                }
            }
            return sb.ToString();
        }
        /// <summary>
        /// Возвращает первую картинку в документе
        /// </summary>
        /// <returns></returns>
        public string vmGetFirstImage() {
            // First non-empty image in document order. Markers have empty images, so they never
            // match.
            foreach(VTextAudioParagraph paragraph in m_textParagraphs) {
                foreach(VTextAudioSentence sentence in paragraph.vpTextSentences) {
                    foreach(VTextAudioSentenceWord word in sentence.vpTextSentenceWords) {
                        if(word.vpImage != string.Empty)
                            return word.vpImage;
                    }
                }
            }
            return string.Empty;
        }
        public int GetAudioStartSampleOfWord(int wordID) {
            // Returns 0 for -1. Otherwise it tracks the start of each word with an id and returns
            // it at the match. For an absent wordID it returns the start of the last such word.
            // With the sample, id 2 gives 30262 and an unknown id gives 36944.
            if(wordID == -1) return 0;
            int result = 0;
            foreach(VTextAudioParagraph paragraph in m_textParagraphs) {
                foreach(VTextAudioSentence sentence in paragraph.vpTextSentences) {
                    foreach(VTextAudioSentenceWord word in sentence.vpTextSentenceWords) {
                        if(word.vpId != -1) {
                            result = word.vpStartAudio;
                            if(word.vpId == wordID)
                                return result;
                        }
                    }
                }
            }
            return result;
        }
        public int GetAudioEndSampleOfWord(int wordID) {
            // Same walk for end samples, without the -1 guard. Words with id -1 are skipped, so -1
            // or an unknown id returns the end of the last word: 37237 in the sample.
            int result = 0;
            foreach(VTextAudioParagraph paragraph in m_textParagraphs) {
                foreach(VTextAudioSentence sentence in paragraph.vpTextSentences) {
                    foreach(VTextAudioSentenceWord word in sentence.vpTextSentenceWords) {
                        if(word.vpId != -1) {
                            result = word.vpEndAudio;
                            if(word.vpId == wordID)
                                return result;
                        }
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// GetString with indication of words by ID:startID -> endID 
        /// </summary>
        /// <param name="startID">start word</param>
        /// <param name="endID">end word</param>
        /// <param name="type">Enum VTypeString</param>
        /// <returns></returns>
        public string vmGetColorString(int startID, int endID, VTypeString type) {
            // Whole-text range highlight without audio. In-range words with a non-blank variant
            // are green; blank ones and words above endID are grey; words below startID take the
            // outer grey. Words get no link or anchor. An endID of -1 means up to id 10000.
            if(endID == -1) endID = 10000;
            StringBuilder sb = new StringBuilder();
            sb.Append(string.Format("<color=#{0}>", cGrey));
            foreach(VTextAudioParagraph paragraph in m_textParagraphs) {
                foreach(VTextAudioSentence sentence in paragraph.vpTextSentences) {
                    foreach(VTextAudioSentenceWord word in sentence.vpTextSentenceWords) {
                        if(word.vpText != "\r\n" && word.vpText != "\t") {
                            string t_place = string.Empty; // text of audioPlace 
                            string link = string.Empty; // text of audioPlace 
                            if(word.vpId >= startID && word.vpId <= endID) {
                                if(word.vpVariants != null &&
                                (word.vpVariants == string.Empty || word.vpVariants == " ")) {

                                    link = string.Format("<color=#{0}>", cGrey);
                                } else {
                                    link = string.Format("<color=#{0}>", cGreen);
                                }
                            } else if(word.vpId > endID) {
                                link = string.Format("<color=#{0}>", cGrey);
                            }
                            if(link != string.Empty) t_place += link;

                            t_place += word.vpItalic ? "<i>" : string.Empty;
                            t_place += word.vpBold ? "<b>" : string.Empty;
                            t_place += (word.vpStyle == "header" && m_isShowHeaderBold) ? "<b>" : string.Empty;
                            t_place += word.vpText;
                            t_place += (word.vpStyle == "header" && m_isShowHeaderBold) ? "</b>" : string.Empty;
                            t_place += word.vpBold ? "</b>" : string.Empty;
                            t_place += word.vpItalic ? "</i>" : string.Empty;
                            t_place += (word.vpSpace) ? " " : "";

                            if(link != string.Empty) t_place += "</color>";

                            // Blank-variant words become plain grey text without style tags or
                            // trailing space.
                            if(word.vpVariants != null &&
                                (word.vpVariants == string.Empty || word.vpVariants == " ")) {
                                t_place = string.Format("<color=#{0}>{1}</color>", cGrey, word.vpText);
                            }

                            sb.Append(t_place);
                        } else {
                            if(word.vpText == "\t")
                                sb.Append(string.Format("<color=#{0}>    </color>", cGrey));
                            else
                                sb.Append(word.vpText);
                        }
                    }
                }
                if(m_textParagraphs[m_textParagraphs.Count - 1] != paragraph) {
                    if(m_isShowExtraLinesOnParagraph)
                        sb.Append("\r\n");
                }
            }
            sb.Append("</color>");
            return sb.ToString();
        }

        /// <summary>
        /// GetString with indication of words by ID:startID -> endID 
        /// </summary>
        /// <param name="audioSample">current place audio</param>
        /// <param name="startID">current word</param>
        /// <param name="endID"> all words</param>
        /// <param name="type">Enum VTypeString</param>
        /// <returns></returns>
        public string vmGetColorString(int audioSample, int startID, int endID, VTypeString type) {
            // Whole-text form of vmGetDialogColorString: the same coloring of each word's start
            // against audioSample, plus paragraph separators. An audioSample of 0 returns
            // vmGetString(type), which has no color tags at all.
            if(audioSample == 0) {
                return vmGetString(type);
            }
            if(endID == -1) endID = 10000;
            StringBuilder sb = new StringBuilder();
            sb.Append(string.Format("<color=#{0}>", cGrey));
            foreach(VTextAudioParagraph paragraph in m_textParagraphs) {
                foreach(VTextAudioSentence sentence in paragraph.vpTextSentences) {
                    foreach(VTextAudioSentenceWord word in sentence.vpTextSentenceWords) {
                        if(word.vpText != "\r\n" && word.vpText != "\t") {
                            string t_place = string.Empty; // text of audioPlace 
                            string link = string.Empty; // text of audioPlace 
                            if(word.vpId >= startID && word.vpId <= endID) {
                                if(word.vpVariants != null &&
                                (word.vpVariants == string.Empty || word.vpVariants == " ")) {
                                    link = string.Format("<color=#{0}>", cGrey);
                                } else {
                                    // The test is strict, so a word starting exactly at
                                    // audioSample stays grey.
                                    if(audioSample > word.vpStartAudio) {
                                        link = string.Format("<color=#{0}>", cGreen);
                                    } else {
                                        link = string.Format("<color=#{0}>", cGrey);
                                    }
                                }
                            } else if(word.vpId > endID) {
                                link = string.Format("<color=#{0}>", cGrey);
                            }
                            if(link != string.Empty) t_place += link;

                            t_place += word.vpItalic ? "<i>" : string.Empty;
                            t_place += word.vpBold ? "<b>" : string.Empty;
                            t_place += (word.vpStyle == "header" && m_isShowHeaderBold) ? "<b>" : string.Empty;
                            t_place += word.vpText;
                            t_place += (word.vpStyle == "header" && m_isShowHeaderBold) ? "</b>" : string.Empty;
                            t_place += word.vpBold ? "</b>" : string.Empty;
                            t_place += word.vpItalic ? "</i>" : string.Empty;
                            t_place += (word.vpSpace) ? " " : "";

                            if(link != string.Empty) t_place += "</color>";
                            if(word.vpVariants != null &&
                                (word.vpVariants == string.Empty || word.vpVariants == " ")) {
                                t_place = string.Format("<color=#{0}>{1}</color>", cGrey, word.vpText);
                            } else {
                                if(type == VTypeString.TMP)
                                    t_place = string.Format("<link=\"{0}\">{1}</link>", word.vpId, t_place);
                                else if(type == VTypeString.HyperText)
                                    t_place = string.Format("<a name=\"{0}\">{1}</a>", word.vpId, t_place);
                                else
                                    t_place = string.Format("<a name=\"{0}\">{1}</a>", word.vpId, t_place);
                            }

                            sb.Append(t_place);
                        } else {
                            if(word.vpText == "\t")
                                sb.Append(string.Format("<color=#{0}>    </color>", cGrey));
                            else
                                sb.Append(word.vpText);
                        }
                    }
                }
                // The separator goes inside the outer grey wrapper, after every paragraph except
                // the last.
                if(m_textParagraphs[m_textParagraphs.Count - 1] != paragraph) {
                    if(m_isShowExtraLinesOnParagraph)
                        sb.Append("\r\n");
                }
            }
            sb.Append("</color>");
            return sb.ToString();
        }

        /// <summary>
        /// Get one structure of word by word id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public VTextAudioSentenceWord vmGetWordStructureByID(int id) {
            // Returns the first word with this id. Words and markers with id -1 are skipped, so -1
            // returns null, as does an unknown id.
            foreach(VTextAudioParagraph paragraph in m_textParagraphs) {
                foreach(VTextAudioSentence sentence in paragraph.vpTextSentences) {
                    foreach(VTextAudioSentenceWord word in sentence.vpTextSentenceWords) {
                        if(word.vpId != -1) {
                            if(word.vpId == id) {
                                return word;
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// GetWord by word id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public string vmGetWordByID(int id) {
            // Returns the variant when it is non-empty and not a single space, otherwise the word
            // text. Returns null when no word has the id.
            string result = null;
            foreach(VTextAudioParagraph paragraph in m_textParagraphs) {
                foreach(VTextAudioSentence sentence in paragraph.vpTextSentences) {
                    foreach(VTextAudioSentenceWord word in sentence.vpTextSentenceWords) {
                        if(word.vpId != -1) {
                            if(word.vpId == id) {
                                if(word.vpVariants != null && word.vpVariants != string.Empty && word.vpVariants != " ")
                                    result = word.vpVariants;
                                else
                                    result = word.vpText;
                                return result;
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// GetWord for dictionary by word id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public string vmGetWordDictionaryByID(int id) {
            // Dictionary key for the word: vpKeyDictionary when non-empty, otherwise the text
            // cleaned by vmClearWordText, so "Rules," gives "rules". Returns null for an unknown
            // id.
            string result = null;
            foreach(VTextAudioParagraph paragraph in m_textParagraphs) {
                foreach(VTextAudioSentence sentence in paragraph.vpTextSentences) {
                    foreach(VTextAudioSentenceWord word in sentence.vpTextSentenceWords) {
                        if(word.vpId != -1) {
                            if(word.vpId == id) {
                                if(!string.IsNullOrEmpty(word.vpKeyDictionary))
                                    result = word.vpKeyDictionary;
                                else
                                    result = vmClearWordText(word.vpText.ToLower());
                                return result;
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// TMP renderer for one paragraph. Words in range are black and the rest take cDefault,
        /// which is black when both bounds are -1 and grey otherwise, so vmGetPageTMP shows a page
        /// all in black. Every non-blank word gets a link, whatever the range.
        /// </summary>
        private string vmGetColorStringParagraphTMP(int startID, int endID, VTextAudioParagraph paragraph) {
            StringBuilder sb = new StringBuilder();
            string cDefault = string.Empty;
            if(startID == -1 && endID == -1)
                cDefault = cBlackHTML;
            else
                cDefault = cGrey;

            foreach(VTextAudioSentence sentence in paragraph.vpTextSentences) {
                foreach(VTextAudioSentenceWord word in sentence.vpTextSentenceWords) {
                    if(word.vpText != "\r\n" && word.vpText != "\t") {
                        string t_place = string.Empty; // text of audioPlace 
                        // && binds tighter than ||, so this matches the inclusive range or either
                        // endpoint. With both bounds at -1 it matches only words whose id is -1.
                        if(word.vpId >= startID && word.vpId <= endID
                             || word.vpId == startID
                             || word.vpId == endID) {
                            t_place += string.Format("<color=#{0}>", cBlackHTML);
                            t_place += word.vpItalic ? "<i>" : string.Empty;
                            t_place += word.vpBold ? "<b>" : string.Empty;
                            t_place += (word.vpStyle == "header" && m_isShowHeaderBold) ? "<b>" : string.Empty;
                            t_place += word.vpText;
                            t_place += (word.vpStyle == "header" && m_isShowHeaderBold) ? "</b>" : string.Empty;
                            t_place += word.vpBold ? "</b>" : string.Empty;
                            t_place += word.vpItalic ? "</i>" : string.Empty;
                            t_place += (word.vpSpace) ? " " : "";
                            t_place += "</color>";

                        } else {
                            t_place += string.Format("<color=#{0}>", cDefault);
                            t_place += word.vpItalic ? "<i>" : string.Empty;
                            t_place += word.vpBold ? "<b>" : string.Empty;
                            t_place += (word.vpStyle == "header" && m_isShowHeaderBold) ? "<b>" : string.Empty;
                            t_place += word.vpText;
                            t_place += (word.vpStyle == "header" && m_isShowHeaderBold) ? "</b>" : string.Empty;
                            t_place += word.vpBold ? "</b>" : string.Empty;
                            t_place += word.vpItalic ? "</i>" : string.Empty;
                            t_place += (word.vpSpace) ? " " : "";
                            t_place += "</color>";
                        }

                        // Blank-variant words are always plain black without a link, even when the
                        // rest of the page is grey.
                        if(word.vpVariants != null &&
                            (word.vpVariants == string.Empty || word.vpVariants == " ")) {
                            t_place = string.Format("<color=#{0}>{1}</color>", cBlackHTML, word.vpText);
                        } else {
                            t_place = string.Format("<link=\"{0}\">{1}</link>", word.vpId, t_place);
                        }
                        sb.Append(t_place);
                    } else {
                        // Tabs take cDefault, so they follow the page's background color.
                        if(word.vpText == "\t")
                            sb.Append(string.Format("<color=#{0}>    </color>", cDefault));
                        else
                            sb.Append(word.vpText);
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// GetPageTMP Default
        /// </summary>
        /// <param name="aPageNumber"></param>
        /// <returns></returns>
        public string vmGetPageTMP(int aPageNumber) {
            // Bounds of -1 and -1 select the all-black default of vmGetColorStringParagraphTMP.
            return vmGetColorStringPageTMP(-1, -1, aPageNumber);
        }

        /// <summary>
        /// GetPageTMP with indication of words by ID:startID -> endID 
        /// </summary>
        /// <param name="startID"></param>
        /// <param name="endID"></param>
        /// <param name="page"></param>
        /// <returns></returns>
        public string vmGetColorStringPageTMP(int startID, int endID, int page) {
            // page is a position in m_textParagraphs and is not bounds-checked, so an out-of-range
            // page throws from the list indexer. The paragraph is wrapped in black. When it is not
            // the last paragraph, "\r\n" follows inside the wrapper.
            StringBuilder sb = new StringBuilder();
            sb.Append(string.Format("<color=#{0}>", cBlackHTML));
            VTextAudioParagraph paragraph = m_textParagraphs[page];
            sb.Append(vmGetColorStringParagraphTMP(startID, endID, paragraph));
            if(m_textParagraphs[m_textParagraphs.Count - 1] != paragraph) {
                if(m_isShowExtraLinesOnParagraph)
                    sb.Append("\r\n");
            }
            sb.Append("</color>");
            return sb.ToString();
        }

        /// <summary>
        /// Releases the model: paragraphs are removed from the end and each one disposed, then the
        /// list is set to null. A second call returns at the null check. Any later method that
        /// walks m_textParagraphs throws NullReferenceException.
        /// </summary>
        public void Dispose() {
            m_xml = null;
            m_description = null;
            if(m_textParagraphs == null)
                return;
            // Walking backwards keeps the indexes still to be visited valid while items are
            // removed.
            for(int i = m_textParagraphs.Count - 1; i > -1; i--) {
                VTextAudioParagraph a = m_textParagraphs[i];
                m_textParagraphs.Remove(a);
                a.Dispose();
                a = null;
            }
            m_textParagraphs = null;
        }
    }
}
