/*
 * Turns a speech recognizer's per-word scores into reading metrics and colored rich-text markup.
 * The void vmResultRecognize is the main path. In local mode vmParse aligns the text's XML word
 * nodes with the recognized words through vmMerge, sets word states from difficulty thresholds and
 * fills the metrics on the score. vmGetParseWords then builds per-word color markup, which is
 * merged into the shared static map and rendered into the stored text. vmGetText and
 * vmGetTextSelected later render the whole text with that markup, or in plain black and grey while
 * no result is stored. All state is static, so every caller shares one result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Welnomex.SpeechScoring.TextAudio;

namespace Welnomex.SpeechScoring.SRI
{
    /// <summary>
    ///  Speech Scoring Result.
    /// </summary>
    public static class VSpeechScoringParser
    {
        #region constants
        
        /// <summary>
        /// The renderers write these six-digit values after '#'. Black marks words inside the
        /// requested ID range, and all words when both bounds are -1; grey marks the rest once a
        /// range is given.
        /// </summary>
        private const string cBlack = "000000";             // Black color Text.
        private const string cGrey = "555555";              // Grey color Text.

        #region Register type encoding

        /// <summary>
        /// Type is word missing in phrase.
        /// </summary>
        private const int cWordMissing = -1;

        /// <summary>
        /// Type is word correct in phrase.
        /// </summary>
        private const int cWordCorrect = 0;

        /// <summary>
        /// Type is word mispronunced in phrase.
        /// </summary>
        private const int cWordMispronounced = 1;

        /// <summary>
        /// Type is word misread in phrase.
        /// </summary>
        private const int cWordMisread = 2;

        /// <summary>
        /// Type is word mismatch in phrase.
        /// </summary>
        private const int cWordMismatch = 3;
        #endregion

        #endregion

        #region fields

        /// <summary>
        /// The void vmResultRecognize fills this map and merges each new result into the previous
        /// one. vmGetText and vmGetTextSelected read it, and their renderers also rewrite its
        /// entries in place. vmClear empties it without setting it to null.
        /// </summary>
        private static SortedDictionary<int, string> m_parsWords = null;                            // parsed word list. Structure: ID of word, string text.
        /// <summary>
        /// Stays null until the overload of vmResultRecognize that returns a word first runs, so
        /// vpWordsScore can return null before then.
        /// </summary>
        private static Dictionary<int, VSpeechScoringWords> m_wordsScore = null;
        /// <summary>
        /// Holds the rendered text of the last successful result, or an error line in the misread
        /// color. While it is empty, vmGetText and vmGetTextSelected use the plain renderer.
        /// </summary>
        private static string m_textRecognize = string.Empty;

        #endregion

        #region properties
        public static Dictionary<int, VSpeechScoringWords> vpWordsScore
        {
            get { return m_wordsScore; }
        }

        /// <summary>
        /// Supplies the hex colors for each word state, for phonemes and for error lines. Markup is
        /// built into strings at once, so replacing this object affects only markup built
        /// afterwards.
        /// </summary>
        public static VSpeechColors vpColors { get; set; } = new VSpeechColors();
        
        public static string vpTextRecognize { get { return m_textRecognize; } }

        /// <summary>
        /// Returns the live shared map, so edits made through it, and the alpha rewrites done while
        /// rendering, are seen by every later call.
        /// </summary>
        public static SortedDictionary<int, string> vpParsWords { get { return m_parsWords; } }

        #endregion

        #region public

        /// <summary>
        /// Empties the word map in place but leaves m_textRecognize set. vmGetText still falls back
        /// to plain rendering afterwards, because it also requires the map to have entries.
        /// </summary>
        public static void vmClear()
        {
            if (m_parsWords != null)
                m_parsWords.Clear();
        }

        #region Structure: Presentation Script with colors for result parse.
        /// <summary>
        /// Renders every word of textAudio as rich text without any recognition result. Paragraphs,
        /// sentences and words are walked in order, and each word keeps its italic, bold and
        /// header-bold tags. Words whose IDs lie in the range are black and the rest take the outer
        /// color. Words with pronunciation variants are wrapped in a link or anchor whose name is
        /// the word ID.
        /// </summary>
        private static string vmGetColorString(VTextAudio textAudio, int startID, int endID, VTypeString type)
        {
            string color = string.Empty;
            // Both bounds at -1 means no range, and then the whole text is black. In that case the
            // inclusive range test below matches only a word whose ID is -1, so all other words
            // fall to the outer color, which is also black.
            if (startID == -1 && endID == -1)
                color = cBlack;
            else
                color = cGrey;
                
            StringBuilder cmb = new StringBuilder();
            // This opening tag is closed by the one appended after the loop, so each word's own
            // color tag sits nested inside it.
            cmb.Append(String.Format("<color=#{0}>", color));
            string span;
            string spanAll;
            foreach (VTextAudioParagraph contentElem in textAudio.vpTextPages)
            {
                foreach (VTextAudioSentence sentence in contentElem.vpTextSentences)
                {
                    foreach (VTextAudioSentenceWord word in sentence.vpTextSentenceWords)
                    {
                        // Line breaks and tabs are emitted without style tags or links. A tab
                        // becomes four spaces in the outer color, and a line break is copied as it
                        // is.
                        if (word.vpText != "\r\n" && word.vpText != "\t")
                        {
                            span = string.Empty;
                            spanAll = string.Empty;
                            //Если фрагмент записан
                            #region VoiceRecord
                            if (word.vpId >= startID && word.vpId <= endID || word.vpId == startID || word.vpId == endID)
                            {
                                // The range test is inclusive at both ends. The extra equality
                                // checks also color the two bound words when the range is given
                                // reversed: with startID 5 and endID 3, no ID passes the first
                                // test, yet the words with IDs 3 and 5 turn black.
                                span += String.Format("<color=#{0}>", cBlack);
                                span += (word.vpItalic ? "<i>" : string.Empty);
                                span += (word.vpBold ? "<b>" : string.Empty);
                                span += ((word.vpStyle == "header" && textAudio.vpIsShowHeaderBold) ? "<b>" : string.Empty);
                                span += word.vpText;
                                span += ((word.vpStyle == "header" && textAudio.vpIsShowHeaderBold) ? "</b>" : string.Empty);
                                span += (word.vpBold ? "</b>" : string.Empty);
                                span += (word.vpItalic ? "</i>" : string.Empty);
                                // The space is added from the word's space flag and placed inside
                                // the color tag, before it closes.
                                span += (word.vpSpace ? " " : "");
                                span += "</color>";
                            }
                            #endregion
                            //Если фрагмент не записан
                            #region TextOnly
                            else
                            {
                                // Words outside the range take the outer color: black with no
                                // range, grey otherwise.
                                span += String.Format("<color=#{0}>", color);
                                span += (word.vpItalic ? "<i>" : string.Empty);
                                span += (word.vpBold ? "<b>" : string.Empty);
                                span += ((word.vpStyle == "header" && textAudio.vpIsShowHeaderBold) ? "<b>" : string.Empty);
                                span += word.vpText;
                                span += ((word.vpStyle == "header" && textAudio.vpIsShowHeaderBold) ? "</b>" : string.Empty);
                                span += (word.vpBold ? "</b>" : string.Empty);
                                span += (word.vpItalic ? "</i>" : string.Empty);
                                span += (word.vpSpace ? " " : "");
                                span += "</color>";
                            }
                            #endregion
                            //Если у фрагмента есть варианты произношения, делаем ссылку.
                            #region have Variants
                            //общий текст фрагмента
                            if (word.vpVariants != null && ( word.vpVariants == string.Empty || word.vpVariants == " "))
                                spanAll = String.Format("<color=#{0}>{1}</color>", color, word.vpText);
                            else
                            {
                                // Reached when variants is null or holds real text. Only then is
                                // the styled span kept and linked by word ID. An empty or
                                // single-space variants value instead gives plain text in the
                                // outer color, which drops the style tags and the in-range black.
                                // TMP produces a link tag; HyperText and every other type produce
                                // the same anchor.
                                if (type == VTypeString.TMP)
                                    spanAll = String.Format("<link=\"{0}\">{1}</link>", word.vpId, span);
                                else
                                    if (type == VTypeString.HyperText)
                                        spanAll = String.Format("<a name=\"{0}\">{1}</a>", word.vpId, span);
                                    else
                                        spanAll = String.Format("<a name=\"{0}\">{1}</a>", word.vpId, span);    
                            }
                            #endregion
                            //Добавили фрагмент текста
                            cmb.Append(spanAll);                
                        }
                        else 
                        {
                            // A tab is widened to four spaces inside a color tag so it is rendered
                            // with the surrounding text color.
                            if (word.vpText == "\t")
                                cmb.Append(String.Format("<color=#{0}>    </color>", color));
                            else
                                cmb.Append(word.vpText);   
                        }                         
                    }
                }
                // Paragraph breaks go only between paragraphs, by reference comparison with the
                // last page, and only when the text asks for extra lines.
                if (textAudio.vpTextPages[textAudio.vpTextPages.Count - 1] != contentElem)
                {
                    if (textAudio.vpIsShowExtraLinesOnParagraph)
                        cmb.Append("\r\n");
                }
            } //end foreach (VTextAudioParagraph contentElem in textAudio.vpTextPages)

            //Добавили закрывающий </color>
            cmb.Append("</color>");
            return cmb.ToString();
        }
        
        /// <summary>
        /// Renders the text with the stored per-word markup for a selection. Parsed words inside
        /// the range show plain black text. Parsed words outside it show their recognition colors
        /// with the two-digit suffix rewritten. Unparsed words are black in range and otherwise
        /// black or grey. The suffix rewrite writes back into parsWords, so the caller's map is
        /// changed.
        /// </summary>
        private static string vmGetColorStringSelected(VTextAudio textAudio, SortedDictionary<int, string> parsWords, int startID, int endID, VTypeString type)
        {
            StringBuilder cmb = new StringBuilder();
            // Per the region below, this pair is the transparency written after each six-digit
            // color in the markup: 'ff' when no range is given, '55' otherwise.
            string color = "55";
            if (startID == -1 && endID == -1)
                color = "ff";

            // Outer color for unparsed words outside the range and for tabs: black with no range,
            // grey with one.
            string backGroundColor = string.Empty;
            if (startID == -1 && endID == -1)
                backGroundColor = cBlack;
            else
                backGroundColor = cGrey;


            foreach (VTextAudioParagraph contentElem in textAudio.vpTextPages)
            {
                foreach (VTextAudioSentence sentence in contentElem.vpTextSentences)
                {
                    foreach (VTextAudioSentenceWord word in sentence.vpTextSentenceWords)
                    {
                        if (word.vpText != "\r\n" && word.vpText != "\t")
                        {
                            string span = string.Empty;
                            #region if have words parse
                            // A word has markup only if vmGetParseWords produced a non-empty
                            // string for its ID.
                            if (parsWords.ContainsKey(word.vpId))
                            {
                                span += (word.vpItalic ? "<i>" : string.Empty);
                                span += (word.vpBold ? "<b>" : string.Empty);
                                span += ((word.vpStyle == "header" && textAudio.vpIsShowHeaderBold) ? "<b>" : string.Empty);

                                #region Заменяем определенной прозрачность на другую прозрачность
                                // Walks every '#'...'>' color value in the word's markup. For
                                // example, in "<color=#aaaaaa>x</color>" the '#' is at 7 and the
                                // '>' at 14. The distance is 7, so the suffix is inserted at 14,
                                // giving "#aaaaaa" plus the two digits before '>'. A distance of 9
                                // means a suffix is already there, and it is replaced.
                                int counter = 0;
                                int counter2 = 0;
                                do
                                {
                                    // Each pass searches from just after the previous '#', so the
                                    // same color is not found twice.
                                    counter = parsWords[word.vpId].IndexOf("#", counter);
                                    if (counter == -1)
                                    {
                                        break;
                                    }
                                    // A '>' that is missing gives counter2 of -1. The difference
                                    // then matches neither 7 nor 9, nothing changes, and the while
                                    // condition ends the loop after this pass.
                                    counter2 = parsWords[word.vpId].IndexOf(">", counter);
                                    if(counter == -1)
                                    {
                                        break;
                                    }
                                    if (counter2 - counter == 7)
                                    {
                                        // Writing back into parsWords changes the shared map, so
                                        // the next render sees eight digits and takes the
                                        // distance-9 branch instead of growing the value again.
                                        parsWords[word.vpId] = parsWords[word.vpId].Insert(counter + 7, color);
                                    }
                                    else
                                        if (counter2 - counter == 9)
                                        {
                                            string parsWord = parsWords[word.vpId].Remove(counter + 7, 2);
                                            parsWords[word.vpId] = parsWord.Insert(counter + 7, color);
                                        }
                                    // Stepping past the current '#' keeps the next IndexOf from
                                    // returning it again.
                                    if (counter != -1)
                                        counter++;
                                } while (counter != -1 && counter2 != -1 && counter < parsWords[word.vpId].Length && counter2 < parsWords[word.vpId].Length) ;
                                #endregion

                                // In-range words drop their recognition colors and show plain
                                // black text. The style tags opened above still wrap them.
                                if ((word.vpId >= startID && word.vpId <= endID) || word.vpId == startID || word.vpId == endID)
                                {
                                    span += string.Format("<color=#{0}>{1}</color>", cBlack, word.vpText);
                                }
                                else
                                {
                                    // Out-of-range words show the stored markup, which carries its
                                    // own color tags, so no outer color tag is added here.
                                    span += parsWords[word.vpId];
                                }
                                span += ((word.vpStyle == "header" && textAudio.vpIsShowHeaderBold) ? "</b>" : string.Empty);
                                span += (word.vpBold ? "</b>" : string.Empty);
                                span += (word.vpItalic ? "</i>" : string.Empty);
                                span += (word.vpSpace ? " " : "");
                            }
                            #endregion
                            #region if don't have words parse
                            else
                            {
                                if ((word.vpId >= startID && word.vpId <= endID) || word.vpId == startID || word.vpId == endID)
                                    span += String.Format("<color=#{0}>", cBlack);
                                else
                                    span += String.Format("<color=#{0}>", backGroundColor);
                                span += (word.vpItalic ? "<i>" : string.Empty);
                                span += (word.vpBold ? "<b>" : string.Empty);
                                span += ((word.vpStyle == "header" && textAudio.vpIsShowHeaderBold) ? "<b>" : string.Empty);
                                span += word.vpText;
                                span += ((word.vpStyle == "header" && textAudio.vpIsShowHeaderBold) ? "</b>" : string.Empty);
                                span += (word.vpBold ? "</b>" : string.Empty);
                                span += (word.vpItalic ? "</i>" : string.Empty);
                                span += (word.vpSpace ? " " : "");
                                span += "</color>";
                            }
                            #endregion

                            string spanAll = string.Empty;
                            // Words without alternatives show plain black text and never carry
                            // recognition colors or links, whether or not they were parsed.
                            if (word.vpVariants != null && (word.vpVariants == string.Empty || word.vpVariants == " "))
                                spanAll = String.Format("<color=#{0}>{1}</color>", cBlack, word.vpText);
                            else
                            {
                                if (type == VTypeString.TMP)
                                    spanAll = String.Format("<link=\"{0}\">{1}</link>", word.vpId, span);
                                else
                                    if (type == VTypeString.HyperText)
                                        spanAll = String.Format("<a name=\"{0}\">{1}</a>", word.vpId, span);
                                    else
                                        spanAll = String.Format("<a name=\"{0}\">{1}</a>", word.vpId, span);
                            }

                            //Добавили фрагмент текста
                            cmb.Append(spanAll);
                        }
                        else
                        {
                            // Tabs use the outer color so they match unparsed text.
                            if (word.vpText == "\t")
                                cmb.Append(String.Format("<color=#{0}>    </color>", backGroundColor));
                            else
                                cmb.Append(word.vpText);                            
                        }
                    }
                }
                if (textAudio.vpTextPages[textAudio.vpTextPages.Count - 1] != contentElem)
                {
                    if (textAudio.vpIsShowExtraLinesOnParagraph)
                        cmb.Append("\r\n");
                }
            } //end foreach (VTextAudioParagraph contentElem in textAudio.vpTextPages)
        

            // Unlike vmGetColorString, no outer color tag wraps this result.
            return cmb.ToString();
        }

        /// <summary>
        /// Same walk as vmGetColorStringSelected, but parsed words always show their recognition
        /// markup. Each one gets its own suffix: 'ff' inside the range or when no range is given,
        /// '55' outside it. Unparsed words are black in range and otherwise take the outer color.
        /// This renderer also rewrites the entries of parsWords in place.
        /// </summary>
        private static string vmGetColorStringResult(VTextAudio textAudio, SortedDictionary<int, string> parsWords, int startID, int endID, VTypeString type)
        {
            StringBuilder cmb = new StringBuilder();
            string color = "55";
            if (startID == -1 && endID == -1)
                color = "ff";

            string backGroundColor = string.Empty;
            if (startID == -1 && endID == -1)
                backGroundColor = cBlack;
            else
                backGroundColor = cGrey;


            foreach (VTextAudioParagraph contentElem in textAudio.vpTextPages)
            {
                foreach (VTextAudioSentence sentence in contentElem.vpTextSentences)
                {
                    foreach (VTextAudioSentenceWord word in sentence.vpTextSentenceWords)
                    {
                        if (word.vpText != "\r\n" && word.vpText != "\t")
                        {
                            string span = string.Empty;
                            #region if have words parse
                            if (parsWords.ContainsKey(word.vpId))
                            {
                                span += (word.vpItalic ? "<i>" : string.Empty);
                                span += (word.vpBold ? "<b>" : string.Empty);
                                span += ((word.vpStyle == "header" && textAudio.vpIsShowHeaderBold) ? "<b>" : string.Empty);

                                // The no-range case is tested per word here, so with both bounds
                                // at -1 every parsed word gets 'ff'.
                                if ((word.vpId >= startID && word.vpId <= endID) || word.vpId == startID || word.vpId == endID || (startID == -1 && endID == -1))
                                {
                                    color = "ff";
                                }
                                else
                                {
                                    color = "55";
                                }

                                #region Заменяем определенной прозрачность на другую прозрачность
                                // Same rewrite as in vmGetColorStringSelected. Both renderers
                                // write into the same map, so whichever ran last decides the
                                // suffix stored for each word.
                                int counter = 0;
                                int counter2 = 0;
                                do
                                {
                                    counter = parsWords[word.vpId].IndexOf("#", counter);
                                    if (counter == -1)
                                    {
                                        break;
                                    }
                                    counter2 = parsWords[word.vpId].IndexOf(">", counter);
                                    if (counter == -1)
                                    {
                                        break;
                                    }
                                    if (counter2 - counter == 7)
                                    {
                                        parsWords[word.vpId] = parsWords[word.vpId].Insert(counter + 7, color);
                                    }
                                    else
                                        if (counter2 - counter == 9)
                                        {
                                            string parsWord = parsWords[word.vpId].Remove(counter + 7, 2);
                                            parsWords[word.vpId] = parsWord.Insert(counter + 7, color);
                                        }
                                    if (counter != -1)
                                        counter++;
                                } while (counter != -1 && counter2 != -1 && counter < parsWords[word.vpId].Length && counter2 < parsWords[word.vpId].Length);
                                #endregion
                                // The markup is used whether the word is in range or not; the
                                // range only sets the suffix above.
                                span += parsWords[word.vpId];
                                span += ((word.vpStyle == "header" && textAudio.vpIsShowHeaderBold) ? "</b>" : string.Empty);
                                span += (word.vpBold ? "</b>" : string.Empty);
                                span += (word.vpItalic ? "</i>" : string.Empty);
                                span += (word.vpSpace ? " " : "");

                            }
                            #endregion
                            #region if don't have words parse
                            else
                            {
                                // Unparsed words follow the same range rule as in the plain
                                // renderer.
                                if ((word.vpId >= startID && word.vpId <= endID) || word.vpId == startID || word.vpId == endID)
                                    span += String.Format("<color=#{0}>", cBlack);
                                else
                                    span += String.Format("<color=#{0}>", backGroundColor);
                                span += (word.vpItalic ? "<i>" : string.Empty);
                                span += (word.vpBold ? "<b>" : string.Empty);
                                span += ((word.vpStyle == "header" && textAudio.vpIsShowHeaderBold) ? "<b>" : string.Empty);
                                span += word.vpText;
                                span += ((word.vpStyle == "header" && textAudio.vpIsShowHeaderBold) ? "</b>" : string.Empty);
                                span += (word.vpBold ? "</b>" : string.Empty);
                                span += (word.vpItalic ? "</i>" : string.Empty);
                                span += (word.vpSpace ? " " : "");
                                span += "</color>";
                            }
                            #endregion

                            string spanAll = string.Empty;
                            // Words without alternatives show plain text in the outer color, so
                            // they never show recognition colors here either.
                            if (word.vpVariants != null && (word.vpVariants == string.Empty || word.vpVariants == " "))
                                spanAll = String.Format("<color=#{0}>{1}</color>", backGroundColor, word.vpText);
                            else
                            {
                                if (type == VTypeString.TMP)
                                    spanAll = String.Format("<link=\"{0}\">{1}</link>", word.vpId, span);
                                else
                                    if (type == VTypeString.HyperText)
                                        spanAll = String.Format("<a name=\"{0}\">{1}</a>", word.vpId, span);
                                    else
                                        spanAll = String.Format("<a name=\"{0}\">{1}</a>", word.vpId, span);
                            }

                            //Добавили фрагмент текста
                            cmb.Append(spanAll);
                        }
                        else
                        {
                            if (word.vpText == "\t")
                                cmb.Append(String.Format("<color=#{0}>    </color>", backGroundColor));
                            else
                                cmb.Append(word.vpText);
                        }
                    }
                }
                if (textAudio.vpTextPages[textAudio.vpTextPages.Count - 1] != contentElem)
                {
                    if (textAudio.vpIsShowExtraLinesOnParagraph)
                        cmb.Append("\r\n");
                }
            } //end foreach (VTextAudioParagraph contentElem in textAudio.vpTextPages)


            return cmb.ToString();
        }
        #endregion

        #region Get text
        /// <summary>
        /// Uses the plain renderer until both the stored text and the word map hold something.
        /// After that it renders with recognition colors through vmGetColorStringResult, which may
        /// rewrite the suffixes in m_parsWords.
        /// </summary>
        public static string vmGetText(VTextAudio textAudio, int startID, int endID, VTypeString type)
        {
            string resultText = string.Empty;

            //Если нет результата распознавания
            if (String.IsNullOrEmpty(m_textRecognize) || m_parsWords == null || m_parsWords.Count == 0)
                resultText = vmGetColorString(textAudio, startID, endID, type);
            else
            {
                resultText = vmGetColorStringResult(textAudio, m_parsWords, startID, endID, type);
            }

            return resultText;
        }

        /// <summary>
        /// Same choice as vmGetText, but with a result present, parsed words inside the range are
        /// shown as plain black text through vmGetColorStringSelected.
        /// </summary>
        public static string vmGetTextSelected(VTextAudio textAudio, int startID, int endID, VTypeString type)
        {
            string resultText = string.Empty;

            //Если нет результата распознавания
            if (String.IsNullOrEmpty(m_textRecognize) || m_parsWords == null || m_parsWords.Count == 0)
                resultText = vmGetColorString(textAudio, startID, endID, type);
            else
            {
                resultText = vmGetColorStringSelected(textAudio, m_parsWords, startID, endID, type);
            }

            return resultText;
        }
        #endregion

        #region Work with scoring
        /// <summary>
        /// Spans from the start of the first non-missing word to the end of the last one, divided
        /// by 100. For example, start 120 and end 470 give 3.5. First and Last throw
        /// InvalidOperationException when no word has state 0 or above, and the callers' catch
        /// blocks turn that into 0.
        /// </summary>
        private static double vmGetTextDuration(VSentenceScore score)
        {
            IEnumerable<VWordScore> words = score.words;

            VWordScore first = words.First(x => x.state >= 0);
            VWordScore last = words.Last(x => x.state >= 0);
            if (first != null && last != null)
                return (last.wordEnd - first.wordStart) / 100.0;
            else
                return Double.PositiveInfinity;
        }

        /// <summary>
        /// Words per minute over the spoken span: the non-missing word count times 60, divided by
        /// the duration. For example, 7 words over 3.5 give 120. Any exception gives 0. A zero
        /// duration does not throw with doubles; it yields infinity, or NaN for zero words.
        /// </summary>
        private static double vmGetWPM(VSentenceScore score)
        {
            IEnumerable<VWordScore> words = score.words;
            double retVal;
            try 
	        {
                double duration = vmGetTextDuration(score);
                double wordSum = words.Where(x => x.state >= 0).Count();
                retVal = (wordSum * 60) / duration;
	        }
	        catch 
	        {
                retVal = 0;
	        }
            return retVal;
        }

        /// <summary>
        /// Same as vmGetWPM but counts only correct words (state 0). For example, 5 correct words
        /// over 3.5 give about 85.7.
        /// </summary>
        private static double vmGetCWPM(VSentenceScore score)
        {
            IEnumerable<VWordScore> words = score.words;
            
            double retVal;
            try
            {
                double duration = vmGetTextDuration(score);
                double wordSum = words.Where(x => x.state == 0).Count();
                retVal = (wordSum * 60) / duration;
            }
            catch
            {
                retVal = 0;
            }
            return retVal;
        }
        /// <summary>
        /// Phonemes per second, taken only over words that have at least one phoneme other than '-'
        /// and a positive duration, so time between words is not counted. For example, words with 4
        /// phonemes in 40 and 3 phonemes in 30 give 0.4 + 0.3 = 0.7, and 7 / 0.7 = 10. Any
        /// exception gives 0.
        /// </summary>
        private static double vmGetPPS(VSentenceScore score)
        {
            IEnumerable<VWordScore> words = score.words;

            double totalDuration = 0;
            int phonemeCount = 0;

            try
            {
                foreach (var word in words)
                {
                    // A null phoneme list counts as zero phonemes, so that word is left out rather
                    // than failing.
                    int pc = word.phonemes != null ? word.phonemes.Where(x => x.phoneme != "-").Count() : 0;
                    double duration = word.wordDurations / 100.0;
                    if (pc > 0 && duration > 0)
                    {
                        totalDuration += duration;
                        phonemeCount += pc;
                    }
                }
            }
            catch
            {
                return 0;
            }

            return totalDuration > 0 ? phonemeCount / totalDuration : 0;
        }

        /// <summary>
        /// Percentage of non-missing words that are mispronounced. The divisor is a double, so the
        /// fraction is kept: 1 of 3 gives 33.33.
        /// </summary>
        private static double vmMispronounced(VSentenceScore score)
        {
            IEnumerable<VWordScore> words = score.words;
            double wCount = words.Where(x => x.state >= 0).Count();
            int retVal = words.Where(x => x.state == cWordMispronounced).Count();
            if (wCount > 0)
                return 100 * retVal / wCount;
            else
                return 0;
        }

        /// <summary>
        /// Linear in the sentence score: 1 gives 0 and 6 gives 100. Integer arithmetic, with no
        /// clamping, so scores outside 1 to 6 give values outside 0 to 100.
        /// </summary>
        private static int vmNativ(VSentenceScore score)
        {
            return (score.score - 1) * 20;
        }

        /// <summary>
        /// Percentage of non-missing words that are misread, computed like vmMispronounced: 2 of 8
        /// gives 25.
        /// </summary>
        private static double vmMisread(VSentenceScore score)
        {
            IEnumerable<VWordScore> words = score.words;
            double wCount = words.Where(x => x.state >= 0).Count();
            int retVal = words.Where(x => x.state == cWordMisread).Count();
            if (wCount > 0)
                return 100 * retVal / wCount;
            else
                return 0;
        }

        /// <summary>
        /// Scales wpm linearly up to the threshold and caps at 100. For example, 90 wpm with a
        /// threshold of 120 gives 75. A threshold of 0 makes any non-negative wpm reach it, so the
        /// result is 100.
        /// </summary>
        private static double vmGetFluency(double wpm, double threshold)
        {
            double retVal = 100;

            if (wpm >= threshold)
                retVal = 100;
            else
                retVal = (100 * wpm / threshold);

            return retVal;
        }

        /// <summary>
        /// Percentage of all words, missing ones included, that were spoken. It is computed only
        /// when the recognizer confidence is at least 45 and there are words; otherwise it is 0.
        /// Integer division truncates: 2 of 3 gives 66.
        /// </summary>
        private static double vmCompleteness(VSentenceScore score)
        {
            int confidence = score.confidence;
            IEnumerable<VWordScore> words = score.words;
            if (confidence >= 45 && words.Count() > 0)
            {
                return 100 * words.Where(x => x.state >= 0).Count() / words.Count();
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// With a positive completeness weight, accuracy is correct words over non-missing words,
        /// so missing words do not lower it. Otherwise it is taken over all words. Mismatched words
        /// count as non-missing. Integer division truncates: 2 correct of 3 gives 66. No words
        /// gives 0.
        /// </summary>
        private static double vmAccuracy(VSentenceScore score, float completenessWeight)
        {
            IEnumerable<VWordScore> words = score.words;
            int wCount = words.Count();
            int wCountE = words.Where(x => x.state >= cWordCorrect).Count();

            if (completenessWeight > 0)
            {
                if (wCountE > 0)
                    return 100 * words.Where(x => x.state == cWordCorrect).Count() / wCountE;
            }
            else
            {
                if (wCount > 0)
                    return 100 * words.Where(x => x.state == cWordCorrect).Count() / wCount;
            }

            return 0;
        }

        /// <summary>
        /// Correct words over all scored words, missing ones included, with the same integer
        /// truncation.
        /// </summary>
        private static double vmAccuracy(VSentenceScore score)
        {
            IEnumerable<VWordScore> words = score.words;

            if (words.Count() > 0)
                return 100 * words.Where(x => x.state == cWordCorrect).Count() / words.Count();
            else
                return 0;
        }

        /// <summary>
        /// Same shape as vmGetFluency, applied to phonemes per second: a pps of 8 with a threshold
        /// of 10 gives 80, and anything at or above the threshold gives 100.
        /// </summary>
        private static double vmGetRhythm(double pps, double threshold)
        {
            double retVal = 100;

            if (pps >= threshold)
                retVal = 100;
            else
                retVal = (100 * pps / threshold);

            return retVal;
        }
        
        /// <summary>
        /// Builds rich-text markup per text word ID from the scored words. Missing words show their
        /// text in the missing color. A word whose ID occurs once and whose phonemes carry text, as
        /// set by vmParseWord, is colored phoneme by phoneme from its state and each phoneme's
        /// failed flag. Other words are colored whole by state. Mismatched words match no branch
        /// and get no entry.
        /// </summary>
        public static SortedDictionary<int, string> vmGetParseWords(VSentenceScore score, VTextAudio textAudio, VDifficultyLevels difficultyLevels)
        {
            SortedDictionary<int, string> lvParseWords = new SortedDictionary<int, string>();
            foreach (VWordScore lvWord in score.words)
            {
                // The lookup runs before the -1 skip, and the result is used below without a null
                // check. Each scored ID other than -1 therefore needs a matching word in
                // textAudio.
                VTextAudioSentenceWord word = textAudio.vmGetWordStructureByID(lvWord.id);
                string parseWord = string.Empty;

                //если необходимо не учитывать пары
                if (lvWord.id == -1)
                    continue;

                #region code before 06/06/2014 
                int state = lvWord.state;
                bool good = state == cWordCorrect;
                // Counts score entries that share this ID. vmMerge gives every word of a
                // multi-word variant the same ID, so such words take the whole-word path.
                int numVariants = score.words.Count(x => x.id == lvWord.id);
                bool hasVariants = numVariants > 1 || (!string.IsNullOrEmpty(word.vpVariants) && word.vpVariants.IndexOf('(') > -1);

                if (state == cWordMissing)
                {
                    parseWord += String.Format("<color=#{0}>{1}</color>",
                        vpColors.vms_word_missing_color, word.vpText);
                }
                else
                {
                    // The phoneme path needs at least one phoneme with text. Otherwise, for
                    // example outside local mode where vmParseWord has not run, the whole word is
                    // colored.
                    if (numVariants == 1 && lvWord.phonemes != null && lvWord.phonemes.Count(x => !String.IsNullOrEmpty(x.text)) != 0)
                    {
                        foreach (var phonemeScore in lvWord.phonemes)
                        {
                            // A phoneme with no failed flag counts as good. vmCheckWordThresholds
                            // only ever sets the flag to true.
                            bool phonemeGood = !phonemeScore.failed.HasValue || !phonemeScore.failed.Value;
                            // In a correct word, failed phonemes take vms_phoneme_good_color. In a
                            // mispronounced word they take vms_phoneme_bad_color. Good phonemes
                            // take the correct color in both, and a misread word colors every
                            // phoneme misread.
                            if (state == 0 && phonemeGood)
                                parseWord += String.Format("<color=#{0}>", vpColors.vms_word_correct_color) + phonemeScore.text + "</color>";
                            if (state == 0 && !phonemeGood)
                                parseWord += String.Format("<color=#{0}>", vpColors.vms_phoneme_good_color) + phonemeScore.text + "</color>";
                            if (state == 1 && phonemeGood)
                                parseWord += String.Format("<color=#{0}>", vpColors.vms_word_correct_color) + phonemeScore.text + "</color>";
                            if (state == 1 && !phonemeGood)
                                parseWord += String.Format("<color=#{0}>", vpColors.vms_phoneme_bad_color) + phonemeScore.text + "</color>";
                            if (state == 2)
                                parseWord += String.Format("<color=#{0}>", vpColors.vms_word_misread_color) + phonemeScore.text + "</color>";
                        }
                    }
                    else
                    {
                        // The whole-word fallback uses the text's own word, not the recognized
                        // text, so markup always shows what the reader was meant to say.
                        if (state == 0)
                            parseWord += String.Format("<color=#{0}>", vpColors.vms_word_correct_color) + word.vpText + "</color>";
                        if (state == 1)
                            parseWord += String.Format("<color=#{0}>", vpColors.vms_word_mispronounced_color) + word.vpText + "</color>";
                        if (state == 2)
                            parseWord += String.Format("<color=#{0}>", vpColors.vms_word_misread_color) + word.vpText + "</color>";
                    }
                }

                #endregion

                // Empty markup, as for a mismatched word, adds no entry, so the renderers treat
                // that word as unparsed.
                if (parseWord == string.Empty)
                {
                    continue;
                }

                // Words of one multi-word variant share an ID, so only the first one's markup is
                // kept.
                if (!lvParseWords.ContainsKey(lvWord.id))
                    lvParseWords.Add(lvWord.id, parseWord);
            }

            return lvParseWords;
        }
 
        /// <summary>
        /// Returns the first scored word, in score order, whose posterior or confidence falls below
        /// the shared word thresholds, or null when all pass. It also makes sure m_wordsScore
        /// exists and changes no other state.
        /// </summary>
        public static VWordScore vmResultRecognize(VSentenceScore sentenceScore, VDifficultyLevels difficultyLevels, int difficultyLevel, VTextAudio textAudio)
        {
            if (m_wordsScore == null)
                m_wordsScore = new Dictionary<int, VSpeechScoringWords>();

            VDifficultyLevelStruct difficulty;
            #region Получаем из единичных difficultyLevel сразу весь блок.
            difficulty = new VDifficultyLevelStruct();
            // vmGetDifficultyLevel is called once per field. The phoneme, word, PPS and WPM
            // thresholds come from the chosen level, while confidence, posterior and exclusion
            // words are shared by all levels.
            difficulty.phoneme = difficultyLevels.vmGetDifficultyLevel(difficultyLevel).vpPhonemeThreshould;
            difficulty.wordConfidence = difficultyLevels.vpConfidenceThreshould;
            difficulty.wordPosterior = difficultyLevels.vpPosteriorThreshould;
            difficulty.word = difficultyLevels.vmGetDifficultyLevel(difficultyLevel).vpWordScoreThreshould;
            difficulty.ExclusionWords = difficultyLevels.vpExclusionWords;
            difficulty.PPSThreshold = difficultyLevels.vmGetDifficultyLevel(difficultyLevel).vpPPSThreshold;
            difficulty.WPMThreshold = difficultyLevels.vmGetDifficultyLevel(difficultyLevel).vpWPMThreshold;
            #endregion

            #region Lock wrong words
            foreach (VWordScore word in sentenceScore.words)
            {
                if (word.posterior < difficulty.wordPosterior || word.confidence < difficulty.wordConfidence)
                {
                    return word;
                }
            }
            #endregion

            return null;
        }

        /// <summary>
        /// Same pipeline as the void vmResultRecognize, but the markup map is built fresh and the
        /// rendered text is returned, not stored, so m_parsWords and m_textRecognize are left as
        /// they were. In local mode vmParse still rewrites the IDs, states and metrics of
        /// sentenceScore.
        /// </summary>
        public static string vmResultRecognizeSimple(VSentenceScore sentenceScore, VDifficultyLevels difficultyLevels, int difficultyLevel, VTextAudio textAudio, int startID, int endID, bool isLocalMode, out string errorStr)
        {
            string result = string.Empty;
            errorStr = string.Empty;

            // A null or empty error means the recognizer produced a result. Any other error yields
            // an empty result and a colored line in errorStr.
            if (sentenceScore.error == null || sentenceScore.error == string.Empty)
            {
                XmlNodeList contentWords = textAudio.vpXmlNode_w;
                VDifficultyLevelStruct difficulty;
                #region Получаем из единичных difficultyLevel сразу весь блок.
                difficulty = new VDifficultyLevelStruct();
                difficulty.phoneme = difficultyLevels.vmGetDifficultyLevel(difficultyLevel).vpPhonemeThreshould;
                difficulty.wordConfidence = difficultyLevels.vpConfidenceThreshould;
                difficulty.wordPosterior = difficultyLevels.vpPosteriorThreshould;
                difficulty.word = difficultyLevels.vmGetDifficultyLevel(difficultyLevel).vpWordScoreThreshould;
                difficulty.ExclusionWords = difficultyLevels.vpExclusionWords;
                difficulty.PPSThreshold = difficultyLevels.vmGetDifficultyLevel(difficultyLevel).vpPPSThreshold;
                difficulty.WPMThreshold = difficultyLevels.vmGetDifficultyLevel(difficultyLevel).vpWPMThreshold;
                // completenessWeight decides in vmAccuracy whether missing words lower accuracy.
                difficulty.completenessWeight = difficultyLevels.vpCompletenessWeight;
                #endregion
                // Without XML word nodes nothing is built and the result stays empty.
                if (contentWords != null)
                {
                    // Outside local mode the word IDs and states are used as they arrive in
                    // sentenceScore.
                    if (isLocalMode)
                        vmParse(sentenceScore, contentWords, difficulty, startID, endID);


                    SortedDictionary<int, string> parsWords = vmGetParseWords(sentenceScore, textAudio, difficultyLevels);
                    // Rendering goes through textAudio with HyperText anchors, not through the
                    // renderers in this class.
                    result = textAudio.vmGetColorString(parsWords, VTypeString.HyperText);
                }
            }
            else
            {
                if (sentenceScore.error == null)
                {
                    errorStr = String.Format("<color=#{0}>Error</color>", vpColors.vms_word_misread_color);
                }
                else
                {
                    errorStr = String.Format("<color=#{0}>{1}</color>", vpColors.vms_word_misread_color, sentenceScore.error);
                }
            } //end if (sentenceScore.error == null || sentenceScore.error == string.Empty)


            return result;
        }

        /// <summary>
        /// Main entry point. On success it optionally aligns and evaluates the words, then rebuilds
        /// m_parsWords, keeping earlier entries whose IDs are not in the new result, and renders
        /// m_textRecognize. On error m_textRecognize becomes an error line in the misread color,
        /// and m_parsWords keeps its previous content.
        /// </summary>
        public static void vmResultRecognize(VSentenceScore sentenceScore, VDifficultyLevels difficultyLevels, int difficultyLevel, VTextAudio textAudio, int startID, int endID, bool isLocalMode)
        {
            if (sentenceScore.error == null || sentenceScore.error == string.Empty)
            {
                XmlNodeList contentWords = textAudio.vpXmlNode_w;
                VDifficultyLevelStruct difficulty;
                #region Получаем из единичных difficultyLevel сразу весь блок.
                difficulty = new VDifficultyLevelStruct();
                difficulty.phoneme = difficultyLevels.vmGetDifficultyLevel(difficultyLevel).vpPhonemeThreshould;
                difficulty.wordConfidence = difficultyLevels.vpConfidenceThreshould;
                difficulty.wordPosterior = difficultyLevels.vpPosteriorThreshould;
                difficulty.word = difficultyLevels.vmGetDifficultyLevel(difficultyLevel).vpWordScoreThreshould;
                difficulty.ExclusionWords = difficultyLevels.vpExclusionWords;
                difficulty.PPSThreshold = difficultyLevels.vmGetDifficultyLevel(difficultyLevel).vpPPSThreshold;
                difficulty.WPMThreshold = difficultyLevels.vmGetDifficultyLevel(difficultyLevel).vpWPMThreshold;
                difficulty.completenessWeight = difficultyLevels.vpCompletenessWeight;
                #endregion
                if (contentWords != null)
                {
                    if (isLocalMode)
                        vmParse(sentenceScore, contentWords, difficulty, startID, endID);


                    // The old map is held so that IDs missing from this result keep their earlier
                    // markup after the new map replaces it.
                    SortedDictionary<int, string> parsWordsOld = m_parsWords;
                    m_parsWords = vmGetParseWords(sentenceScore, textAudio, difficultyLevels);
                    if (parsWordsOld != null && parsWordsOld.Count != 0)
                    {
                        foreach (var parsWord in parsWordsOld)
                        {
                            // For an ID in both maps the new markup stays; the empty branch leaves
                            // it unchanged.
                            if (m_parsWords.ContainsKey(parsWord.Key))
                            { 
                            }
                            else
                                m_parsWords.Add(parsWord.Key, parsWord.Value);
                        }
                    }
                    // The merged map is rendered, so the stored text covers earlier and current
                    // results together.
                    m_textRecognize = textAudio.vmGetColorString(m_parsWords, VTypeString.HyperText);
                }
            }
            else
            {
                if (sentenceScore.error == null)
                {
                    m_textRecognize = String.Format("<color=#{0}>Error</color>", vpColors.vms_word_misread_color);
                }
                else
                {
                    m_textRecognize = String.Format("<color=#{0}>{1}</color>", vpColors.vms_word_misread_color, sentenceScore.error);
                }
            } //end if (sentenceScore.error == null || sentenceScore.error == string.Empty)
        }
        #endregion

        #region vmParse
        /// <summary>
        /// Turns XML word nodes into content elements in document order. Only IDs inside the
        /// inclusive range are kept, unless either bound is -1, and words whose variants attribute
        /// is blank are dropped. Each node needs an id attribute holding an integer, or the
        /// conversion fails with an exception.
        /// </summary>
        private static List<VContentElement> vmConvertList(IEnumerable<XmlNode> nodes, int startID, int endID)
        {
            var retValue = new List<VContentElement>();
            foreach (var node in nodes)
            {
                int currentID = Convert.ToInt32(node.Attributes["id"].Value);
                // Filtering applies only when both bounds are set. With startID 3 and endID 5 only
                // IDs 3, 4 and 5 pass; with either bound at -1 every node passes.
                if ((currentID < startID || currentID > endID) && startID != -1 && endID != -1)
                {
                    continue;
                }
                // As in the recognizer grammar, a word whose variants are blank is not spoken.
                if (node.Attributes["variants"] != null && node.Attributes["variants"].Value.Trim(' ').Length == 0)
                {
                    continue;
                }

                VContentElement element = new VContentElement();
                element.id = Convert.ToInt32(node.Attributes["id"].Value);
                element.text = node.InnerText;
                // An empty variant tells vmMerge to match the node text itself; otherwise the
                // variant grammar string is matched.
                element.variant = node.Attributes["variants"] == null ? string.Empty : node.Attributes["variants"].Value;
                retValue.Add(element);
            }
            return retValue;
        }

        /// <summary>
        /// Aligns the content with the recognized words, sets each word's state, and then fills the
        /// metrics on score. The order matters: the metrics read the states vmMerge sets, rhythm
        /// needs PPS, and fluency needs WPM.
        /// </summary>
        public static void vmParse(VSentenceScore score, System.Xml.XmlNodeList contentWords, VDifficultyLevelStruct difficulty, int startID, int endID)
        {
            var contents = vmConvertList(contentWords.Cast<XmlNode>(), startID, endID);

            // vmMerge replaces score.words with a list that may be longer, so every metric below
            // also counts the missing words it appends.
            vmMerge(contents, score, difficulty);

            score.WPM = vmGetWPM(score);
            score.CWPM = vmGetCWPM(score);
            score.PPS = vmGetPPS(score);
            score.rhytm = vmGetRhythm(score.PPS, difficulty.PPSThreshold);
            score.fluency = vmGetFluency(score.WPM, difficulty.WPMThreshold);
            score.completeness = vmCompleteness(score);
            score.accuracy = vmAccuracy(score, difficulty.completenessWeight);
            score.mispronounced = vmMispronounced(score);
            score.misread = vmMisread(score);
            score.nativ = vmNativ(score);
        }

        /// <summary>
        /// Walks the content elements with one cursor over the recognized words. A plain word
        /// matches one recognized word by text. A variant consumes as many recognized words as its
        /// chosen expansion has. Matched words get the content ID, phoneme text and a threshold
        /// state, and a failed match marks the slot a mismatch. Content left after the recognized
        /// words run out is appended as missing words.
        /// </summary>
        private static void vmMerge(IEnumerable<VContentElement> contents, VSentenceScore score, VDifficultyLevelStruct difficulty)
        {
            int index = 0;
            var additionalWords = new List<VWordScore>();
            // Items are written through score.words[index].field, which works only for a reference
            // type, so the array and the list hold the same objects. The array gives a fixed
            // length and the joined text for matching.
            VWordScore[] wordScores = score.words.ToArray();
            
            foreach (var contentElem in contents)
            {
                // A non-empty variants string replaces the node text for matching.
                string text = String.IsNullOrEmpty(contentElem.variant) ? contentElem.text : contentElem.variant;

                // Once every recognized word is used, each remaining content element becomes a
                // missing word with state -1, carrying only its ID and text.
                if (index >= wordScores.Length)
                {
                    var addWord = new VWordScore();
                    addWord.id = contentElem.id;
                    addWord.text = text;
                    addWord.state = cWordMissing;
                    additionalWords.Add(addWord);
                    continue;
                }

                // A space, '(' or '[' marks variant grammar. A '?' alone does not, so a text like
                // "?word" is compared as a plain word.
                if (text.Contains(' ') || text.Contains('(') || text.Contains('['))
                {
                    // Picks the longest expansion that the recognized words from the cursor onward
                    // begin with.
                    text = vmGetRecognizedVariant(wordScores, index, text);
                    // When no variant matches the recognised words, the slot is a mismatch, as for
                    // a plain word below.
                    if (text == null)
                    {
                        score.words[index].id = contentElem.id;
                        score.words[index].state = cWordMismatch;
                        ++index;
                        continue;
                    }
                    var parseWords = new List<VWordScore>();
                    // Each piece of the chosen variant is trimmed of brackets and compared
                    // exactly, without lowercasing, with the recognized word at the cursor. On a
                    // match the cursor advances; a piece that does not match is skipped and the
                    // cursor stays put.
                    foreach (string element in text.Split(' '))
                    {
                        if (index >= wordScores.Length)
                            continue;
                        var word = score.words[index];
                        var curText = element.Trim(' ', '[', ']', '(', ')');
                        if (word.text == curText)
                        {
                            word.id = contentElem.id;
                            vmParseWord(word, curText);
                            vmCheckWordThresholds(word, difficulty);
                            parseWords.Add(word);
                            ++index;
                        }
                    }

                    // Every word of a multi-word variant gets the worst state of its parts, since
                    // the states rise from correct to misread. An optional group that is not said
                    // gives an empty variant, which matches no piece.
                    var outerStateForWord = parseWords.Select(x => x.state).DefaultIfEmpty(cWordCorrect).Max();
                    foreach (var word in parseWords)
                    {
                        word.state = outerStateForWord;
                    }
                    continue;
                }

                // Recognized text is compared with the lowercased content text. On a match,
                // phonemes are split over the original node text, not the variant.
                var scoreWord = score.words[index];
                if (scoreWord.text == text.ToLower())
                {
                    scoreWord.id = contentElem.id;
                    vmParseWord(scoreWord, contentElem.text);
                    vmCheckWordThresholds(scoreWord, difficulty);
                }
                else
                {
                    // On a mismatch the cursor still advances, so one wrong word does not shift
                    // the alignment of the words after it.
                    scoreWord.id = contentElem.id;
                    scoreWord.state = cWordMismatch;
                }
                ++index;
            }

            // Missing words are appended after the recognized ones. Recognized words left beyond
            // the last content element keep the ID and state they arrived with.
            wordScores = wordScores.
                            Union(additionalWords).
                            ToArray();

            score.words = new List<VWordScore>(wordScores);
        }

        /// <summary>
        /// Joins the recognised words from position onward and returns the longest expanded variant
        /// that the joined text begins with, in whole words, or null if none does.
        /// </summary>
        private static string vmGetRecognizedVariant(VWordScore[] words, int position, string text)
        { 
            // Joins the recognized words from position onward with single spaces: "the", "big",
            // "cat" from 0 give "the big cat". Aggregate without a seed throws on an empty
            // sequence, so position must be inside the array, which vmMerge ensures.
            string wordsStr = words.
                                Skip(position).
                                Select(x => x.text).
                                Aggregate((x, y) => x + " " + y);
            // Longest first, so "the big" is chosen over "the" when both fit.
            var variants = 
                vmGetVariations(text)
                .OrderByDescending(x => x.Length);
            foreach (var variant in variants)
                // A variant ends at a word's end, so "cat" does not match "cats".
                if (wordsStr.StartsWith(variant) && (variant.Length == 0 || wordsStr.Length == variant.Length || wordsStr[variant.Length] == ' '))
                    return variant;
            
            // An empty expansion from an optional group passes the test at once, so null is
            // returned only when the text has no such empty expansion.
            return null;
        }

        /// <summary>
        /// Splits originalText into per-phoneme pieces by finding each phoneme's grapheme, in
        /// order, in the lowercased text. A piece runs from the end of the previous match through
        /// this grapheme, so skipped letters join the next phoneme. For example, "ship" with
        /// graphemes "sh" and "p" gives "sh" and "ip". A grapheme that is not found leaves that
        /// phoneme's text as it was.
        /// </summary>
        private static void vmParseWord(VWordScore wordScore, string originalText)
        {
            string currentText = originalText.ToLower();
            int index;
            int prevIndex = 0;
            foreach (var phoneme in wordScore.phonemes)
            {
                index = currentText.IndexOf(phoneme.grapheme, prevIndex);
                if (index == -1)
                    continue;

                phoneme.text = originalText
                            .Substring(prevIndex, index - prevIndex + phoneme.grapheme.Length);
                prevIndex = index + phoneme.grapheme.Length;
            }
            // Any tail is added to the last phoneme: "Ships" with "sh", "i", "p" gives "Sh", "i",
            // "ps". A non-empty word with an empty phoneme list makes Last throw here.
            if (prevIndex < originalText.Length)
                wordScore.phonemes.Last().text += originalText.Substring(prevIndex);
        }

        /// <summary>
        /// Resets the state to correct. Low posterior or confidence makes the word misread and
        /// fails every phoneme. Otherwise, unless the recognized text is an exclusion word, each
        /// phoneme below the phoneme threshold fails, and the word becomes mispronounced only if
        /// its score is also below the word threshold. For example, with a phoneme threshold of 50,
        /// phonemes scoring 60 and 40, and word score 70 against 65, the word stays correct with
        /// one failed phoneme.
        /// </summary>
        private static void vmCheckWordThresholds(VWordScore word, VDifficultyLevelStruct difficulty)
        {
            word.state = cWordCorrect;
            if (word.posterior < difficulty.wordPosterior || word.confidence < difficulty.wordConfidence)
            {
                word.state = cWordMisread;
                foreach (var phoneme in word.phonemes)
                {
                    // This method only ever sets failed to true, so flags from an earlier
                    // evaluation of the same word stay set.
                    phoneme.failed = true;
                }
            }
            else if (!difficulty.ExclusionWords.Contains(word.text))
            {
                bool hasFailed = false;
                foreach (var phoneme in word.phonemes)
                {
                    if (phoneme.score < difficulty.phoneme)
                    {
                        hasFailed = true;
                        phoneme.failed = true;
                    }
                }

                if (hasFailed && word.score < difficulty.word)
                    word.state = cWordMispronounced;
            }
        }

        /// <summary>
        /// Expands a variant grammar string into every spoken alternative. The text is cut into
        /// blocks, each with a list of options; the cartesian product takes one option from each
        /// block, and each pick is joined with spaces and whitespace-collapsed. For example, "a [b
        /// c] ?d" gives "a b d", "a b", "a c d" and "a c".
        /// </summary>
        private static IEnumerable<string> vmGetVariations(string text)
        {
            // The scanner skips the character right after a closing bracket, so without this space
            // the '(' of a second adjacent group would be missed.
            text = text.Replace(")(", ") (");
            var combinations = vmGetCombinations(text);
            var cartesianProduct = CartesianProduct(combinations);
            return cartesianProduct
                    .Select(x =>
                    {
                        string origin = x.Aggregate((a, b) => a + " " + b);
                        return Regex.Replace(origin, @"\s+", " ").Trim();
                    });
        }

        /// <summary>
        /// Scans left to right and yields one option list per block. A plain word, ended by
        /// whitespace or the end of text, gives itself. A '?' gives the next word or group plus an
        /// empty option, '(' gives all expansions of its content, and '[' gives each alternative.
        /// Each handler leaves i on the character after its block, and the loop's i++ then skips
        /// it, which in this grammar is the separating space.
        /// </summary>
        private static IEnumerable<IEnumerable<string>> vmGetCombinations(string text)
        {
            string block;
            int start = 0;
            char symbol;
            string previous;
            for (int i = 0; i < text.Length; i++)
            {
                symbol = text[i];
                // Two spaces in a row yield an empty word, and a word after a group may carry a
                // leading space. The join in vmGetVariations collapses both.
                if (Char.IsWhiteSpace(symbol))
                {
                    previous = text.Substring(start, i - start);
                    yield return Enumerable.Repeat(previous, 1);
                    start = i + 1;
                    continue;
                }

                // Letters never end a word. Digits, apostrophes and other characters fall to the
                // default case and stay part of the current word.
                if (Char.IsLetter(symbol))
                    continue;

                switch (symbol)
                {
                    case '?':
                        {
                            yield return vmOptional(text, ref i);
                            start = i;
                            break;
                        }
                    case '(':
                        {
                            yield return vmAndBlock(text, ref i);
                            start = i;
                            break;
                        }
                    case '[':
                        {
                            yield return vmOrBlock(text, ref i);
                            start = i;
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }

            block = text.Substring(start);
            if (!string.IsNullOrEmpty(block))
            {
                yield return Enumerable.Repeat(block, 1);
            }
            yield break;
        }

        /// <summary>
        /// Entered with start on '?'. The optional part begins at start+1 and is a bracketed group
        /// or a single word, and its expansions come with an empty option so it may be left out.
        /// start then moves to the space after a single word, or past the block's last character;
        /// for example "?(a b) c" gives "a b" and "".
        /// </summary>
        private static IEnumerable<string> vmOptional(string text, ref int start)
        {
            int end = vmGetBlockEnd(text, start + 1);
            string block = text.Substring(start + 1, end - start).Trim();
            start = text[end] == ' ' ? end : end + 1;

            var variations = new List<string>() { string.Empty };
            return vmGetVariations(block).Concat(variations);
        }

        /// <summary>
        /// Entered with start on '('. Returns every expansion of the content up to the matching
        /// ')', with start moved past it: "(a [b c])" gives "a b" and "a c".
        /// </summary>
        private static IEnumerable<string> vmAndBlock(string text, ref int start)
        {
            int end = vmGetBlockEnd(text, start);
            string block = text.Substring(start + 1, end - start - 1).Trim();
            start = end + 1;
            return vmGetVariations(block);
        }

        /// <summary>
        /// Entered with start on '['. Each block of the content becomes one alternative, and the
        /// lists are flattened rather than combined, so "[a (b c)]" gives "a" and "b c".
        /// </summary>
        private static IEnumerable<string> vmOrBlock(string text, ref int start)
        {
            int end = vmGetBlockEnd(text, start);
            string block = text.Substring(start + 1, end - start - 1).Trim();
            start = end + 1;
            var variations = vmGetCombinations(block);
            var retVal = new List<string>();
            foreach (var item in variations)
                retVal.AddRange(item);
            return retVal;
        }

        /// <summary>
        /// Chooses how a block ends from the character at start: the matching bracket for '(' or
        /// '[', or else the next space or the last index.
        /// </summary>
        private static int vmGetBlockEnd(string text, int start)
        {
            text = text.Trim();
            char symbol = text[start];
            switch (symbol)
            {
                case '(':
                    return vmGetBlockEnd(text, start, '(', ')');
                case '[':
                    return vmGetBlockEnd(text, start, '[', ']');
                default:
                    // For a word after '?' and any other character, the block ends at the next
                    // space after start, or at the last index of text.
                    int space = text.IndexOf(' ', start);
                    return space == -1 ? text.Length - 1 : space;
            }
        }

        /// <summary>
        /// Tracks nesting with a stack of open positions and returns the close that pairs with the
        /// opener at start. For example, "(a (b) c)" from 0 returns 8, not 5. Text that runs out
        /// without that close returns the last index.
        /// </summary>
        private static int vmGetBlockEnd(string text, int start, char open, char close)
        {
            var positions = new Stack<int>();
            for (int i = start; i < text.Length; i++)
            {
                char symbol = text[i];
                if (symbol == open)
                    positions.Push(i);
                if (symbol == close)
                {
                    int openPos = positions.Pop();
                    if (openPos == start)
                        return i;
                }
            }

            return text.Length - 1;
        }

        /// <summary>
        /// Starts from one empty sequence and, for each option list, extends every partial sequence
        /// by every option. The result count is the product of the list sizes, so [a], [b, c], [d,
        /// ""] give 1 × 2 × 2 = 4 sequences, and any empty list gives none.
        /// </summary>
        private static IEnumerable<IEnumerable<T>> CartesianProduct<T>(
                IEnumerable<IEnumerable<T>> sequences)
        {
            IEnumerable<IEnumerable<T>> emptyProduct = new[] { Enumerable.Empty<T>() };
            IEnumerable<IEnumerable<T>> result = emptyProduct;
            foreach (IEnumerable<T> sequence in sequences)
            {
                // The query is deferred, so each enumeration of the result re-runs it.
                // vmGetRecognizedVariant enumerates it once, through its ordering.
                result = from seq in result
                         from item in sequence
                         select seq.Concat(new[] { item });
            }
            return result;
        }

        #endregion

        #endregion
    }
}
