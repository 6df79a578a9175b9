/*
 * Loads scoring settings from XML: thresholds and weights come from the attributes of a
 * DifficultyLevels element, and its children supply difficulty levels, weighting modes, excluded
 * words and per-mode audio limits. vmLoadFromFolder reads the file text and passes it to
 * vmLoadString. vmLoadString picks the element for the requested model, falling back first to the
 * "default" model and then to any DifficultyLevels element in the document. Each load rebuilds the
 * lists, but a scalar property keeps its earlier value when its optional attribute is missing.
 * vmGetDifficultyLevel needs a prior successful load, and Dispose clears only the strings and the
 * level list.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;

namespace Welnomex.SpeechScoring.SRI
{
    public class VDifficultyLevels : IDisposable
    {
        /// <summary>
        /// Taken from the required type attribute of the selected DifficultyLevels element.
        /// </summary>
        public string vpType { get; private set; }
        public bool vpToBold { get; private set; }
        /// <summary>
        /// Required attribute posterior_threshould; it must be integer text, since a value such as
        /// "0.5" makes int.Parse throw and the load fail.
        /// </summary>
        public int vpPosteriorThreshould { get; private set; }
        public int vpConfidenceThreshould { get; private set; }
        /// <summary>
        /// Optional in the XML; it stays 0 on a fresh instance, or keeps the previous load's value,
        /// when the attribute is absent.
        /// </summary>
        public int vpPausesThreshold { get; set; }
        public float vpAccuracyWeight { get; set; }
        public int vpSentenceConfidenceThreshould { get; set; }
        public float vpCompletenessWeight { get; set; }
        public float vpFluencyWeight { get; set; }
        public float vpRhythmWeight { get; set; }
        public float vpNativenessWeight { get; set; }
        /// <summary>
        /// Holds the file name exactly as passed in, not the joined path.
        /// </summary>
        public string vpDifficultyFile { get; private set; }
        public int vpSentenceThreshould { get; private set; }
        public int vpWordScoreThresh1 { get; set; }
        public int vpWordScoreThresh2 { get; set; }
        public float vpPhoneScoreThresh1 { get; set; }
        public float vpPhoneScoreThresh2 { get; set; }
        public int vpConfidenceThresh1 { get; set; }
        public int vpConfidenceThresh2 { get; set; }
        /// <summary>
        /// Filled in document order; when ids repeat, vmGetDifficultyLevel returns the first match.
        /// </summary>
        public List<VDifficultyLevel> vpDifficultyLevel { get; private set; }
        public List<VDifficultyLevelMode> vpDifficultyLevelMode { get; private set; }
        /// <summary>
        /// Keyed by the mode attribute of each AudioLimit element; a repeated mode makes the whole
        /// load return false.
        /// </summary>
        public Dictionary<string, VDifficultyAudioLimit> vpAudioLimits { get; private set; }
        public List<string> vpExclusionWords { get; private set; }

        /// <summary>
        /// Load Difficulty Level from folder
        /// </summary>
        /// <param name="folder">folder contains xml</param>
        /// <param name="fileName">xml file name</param>
        /// <param name="model">model type (AzureUS, AzureUK, Nuance...)</param>
        public bool vmLoadFromFolder(string folder, string fileName, string model)
        {
            // Stays empty only if the file itself is empty, and vmLoadString then rejects the
            // empty text.
            string sFile = string.Empty;
            //Load string from file
            try
            {
                // Joined with a forward slash: folder "data" and file "levels.xml" give
                // "data/levels.xml".
                string full = string.Format("{0}/{1}", folder, fileName);
                using (System.IO.StreamReader rr = System.IO.File.OpenText(full))
                {
                    sFile = rr.ReadToEnd();
                }
            }
            catch { return false; }
            //Loads from string
            return vmLoadString(sFile, fileName, model);
        }

        /// <summary>
        /// Drops the first character, so "#FF0000" becomes "FF0000"; an empty string throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public string vmGetStringFromStringColor(string color)
        {
            return color.Remove(0, 1);
        }

        ///<summary>Load Difficulty levels from string XML</summary>
        ///<param name="xml">XML Content</param>
        ///<param name="fileName">File Name</param>
        ///<param name="model">Model type (AzureUS, AzureUK, Nuance...)</param>
        ///<returns>true or false</returns>
        public bool vmLoadString(string xml, string fileName, string model)
        {
            // Empty input is rejected before any property or list is changed.
            if (xml == null || xml == string.Empty) return false;
            try
            {
                
                // The name is recorded before parsing, so it remains set even when the XML later
                // fails to load.
                this.vpDifficultyFile = fileName;
                XmlDocument oDoc = new XmlDocument();
                oDoc.LoadXml(xml);
                // For model "AzureUS" this selects /Models/model[@id='AzureUS']/DifficultyLevels.
                XmlNodeList oNodeModel = oDoc.SelectNodes(string.Format("/Models/model[@id='{0}']/DifficultyLevels", model));
                // SelectNodes returns an empty list when nothing matches, so the Count test is
                // what triggers the fallback to the "default" model.
                if (oNodeModel == null || oNodeModel.Count == 0) oNodeModel = oDoc.SelectNodes(string.Format("/Models/model[@id='{0}']/DifficultyLevels", "default"));
                // The last fallback collects DifficultyLevels elements at any depth, so a document
                // without a Models wrapper still loads.
                if (oNodeModel == null || oNodeModel.Count == 0) oNodeModel = oDoc.GetElementsByTagName("DifficultyLevels");

                // The lists are replaced on every load so entries from a previous load don't
                // remain. If several elements matched, they all append to these same lists.
                vpDifficultyLevel = new List<VDifficultyLevel>();
                vpDifficultyLevelMode = new List<VDifficultyLevelMode>();
                vpExclusionWords = new List<string>();
                vpAudioLimits = new Dictionary<string, VDifficultyAudioLimit>();
                foreach (XmlNode oNode in oNodeModel)
                {
                    // Required attributes: a missing one yields null and a NullReferenceException,
                    // and bad text yields a FormatException. Both are caught below and the method
                    // returns false, but properties set earlier in this pass keep their new
                    // values.
                    this.vpPosteriorThreshould = int.Parse(oNode.Attributes["posterior_threshould"].Value, CultureInfo.InvariantCulture);
                    this.vpConfidenceThreshould = int.Parse(oNode.Attributes["confidence_threshould"].Value, CultureInfo.InvariantCulture);
                    this.vpType = oNode.Attributes["type"].Value;
                    // Optional attributes overwrite a value only when present. When several
                    // elements matched, the last one that has the attribute wins.
                    if (oNode.Attributes["pauses_threshold"] != null)
                        this.vpPausesThreshold = int.Parse(oNode.Attributes["pauses_threshold"].Value, CultureInfo.InvariantCulture);
                    if (oNode.Attributes["sentence_threshould"] != null)
                        this.vpSentenceThreshould = int.Parse(oNode.Attributes["sentence_threshould"].Value, CultureInfo.InvariantCulture);
                    if (oNode.Attributes["accuracy_weight"] != null)
                        this.vpAccuracyWeight = float.Parse(oNode.Attributes["accuracy_weight"].Value, CultureInfo.InvariantCulture);
                    if (oNode.Attributes["completeness_weight"] != null)
                        this.vpCompletenessWeight = float.Parse(oNode.Attributes["completeness_weight"].Value, CultureInfo.InvariantCulture);
                    if (oNode.Attributes["fluency_weight"] != null)
                        this.vpFluencyWeight = float.Parse(oNode.Attributes["fluency_weight"].Value, CultureInfo.InvariantCulture);
                    if (oNode.Attributes["rhythm_weight"] != null)
                        this.vpRhythmWeight = float.Parse(oNode.Attributes["rhythm_weight"].Value, CultureInfo.InvariantCulture);
                    if (oNode.Attributes["nativeness_weight"] != null)
                        this.vpNativenessWeight = float.Parse(oNode.Attributes["nativeness_weight"].Value, CultureInfo.InvariantCulture);
                    if (oNode.Attributes["sentence_confidence_threshould"] != null)
                        this.vpSentenceConfidenceThreshould = int.Parse(oNode.Attributes["sentence_confidence_threshould"].Value, CultureInfo.InvariantCulture);


                    if (oNode.Attributes["word_score_thresh_1"] != null)
                        this.vpWordScoreThresh1 = int.Parse(oNode.Attributes["word_score_thresh_1"].Value, CultureInfo.InvariantCulture);
                    if (oNode.Attributes["word_score_thresh_2"] != null)
                        this.vpWordScoreThresh2 = int.Parse(oNode.Attributes["word_score_thresh_2"].Value, CultureInfo.InvariantCulture);
                    if (oNode.Attributes["phone_score_thresh_1"] != null)
                        this.vpPhoneScoreThresh1 = float.Parse(oNode.Attributes["phone_score_thresh_1"].Value, CultureInfo.InvariantCulture);
                    if (oNode.Attributes["phone_score_thresh_2"] != null)
                        this.vpPhoneScoreThresh2 = float.Parse(oNode.Attributes["phone_score_thresh_2"].Value, CultureInfo.InvariantCulture);
                    if (oNode.Attributes["confidence_thresh_1"] != null)
                        this.vpConfidenceThresh1 = int.Parse(oNode.Attributes["confidence_thresh_1"].Value, CultureInfo.InvariantCulture);
                    if (oNode.Attributes["confidence_thresh_2"] != null)
                        this.vpConfidenceThresh2 = int.Parse(oNode.Attributes["confidence_thresh_2"].Value, CultureInfo.InvariantCulture);

                    // Children are dispatched by element name; comments, text and unknown element
                    // names fall through every branch and are ignored.
                    foreach (XmlNode node in oNode.ChildNodes)
                    {
                        if (node.Name == "DifficultyLevel")
                        {

                            VDifficultyLevel oLev = new VDifficultyLevel();

                            // The id and percentFA attributes are required. The optional
                            // thresholds keep their constructor defaults: 1 for WPM_Threshold and
                            // pps_threshold, 0 for the others.
                            oLev.vpID = int.Parse(node.Attributes["id"].Value, CultureInfo.InvariantCulture);
                            oLev.vpPercentFA = int.Parse(node.Attributes["percentFA"].Value, CultureInfo.InvariantCulture);
                            if (node.Attributes["word_score_threshould"] != null)
                                oLev.vpWordScoreThreshould = int.Parse(node.Attributes["word_score_threshould"].Value, CultureInfo.InvariantCulture);
                            if (node.Attributes["phoneme_threshould"] != null)
                                oLev.vpPhonemeThreshould = float.Parse(node.Attributes["phoneme_threshould"].Value, CultureInfo.InvariantCulture);
                            if (node.Attributes["WPM_Threshold"] != null)
                                oLev.vpWPMThreshold = float.Parse(node.Attributes["WPM_Threshold"].Value, CultureInfo.InvariantCulture);
                            if (node.Attributes["pps_threshold"] != null)
                                oLev.vpPPSThreshold = float.Parse(node.Attributes["pps_threshold"].Value, CultureInfo.InvariantCulture);
                            // InnerText joins all text beneath the element and becomes the level's
                            // display text.
                            oLev.vpText = node.InnerText;

                            vpDifficultyLevel.Add(oLev);
                        }
                        else if (node.Name == "mode")
                        {
                            VDifficultyLevelMode md = new VDifficultyLevelMode();
                            md.vpType = node.Attributes["type"].Value;
                            // Each child must be an element with a name attribute; a text or
                            // comment child has null Attributes, and the resulting exception makes
                            // the whole load return false.
                            foreach (XmlNode mdn in node)
                            {
                                string sName = mdn.Attributes["name"].Value;
                                float val = 0;
                                switch (sName)
                                {
                                    case "completeness_weight":
                                        // TryParse sets the weight to 0 when the text is
                                        // unparsable rather than failing the load. An element with
                                        // no content has a null FirstChild, which throws instead.
                                        float.TryParse(mdn.FirstChild.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out val);
                                        md.vpCompletenessWeight = val;
                                        break;
                                    case "sufficiency_weight":
                                        float.TryParse(mdn.FirstChild.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out val);
                                        md.vpSufficiencyWeight = val;
                                        break;
                                    case "accuracy_weight":
                                        float.TryParse(mdn.FirstChild.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out val);
                                        md.vpAccuracyWeight = val;
                                        break;
                                    case "fluency_weight":
                                        float.TryParse(mdn.FirstChild.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out val);
                                        md.vpFluencyWeight = val;
                                        break;
                                    case "rhythm_weight":
                                        float.TryParse(mdn.FirstChild.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out val);
                                        md.vpRhythmWeight = val;
                                        break;
                                    // Names not listed leave that weight at 0.
                                    default:
                                        break;
                                }
                            }
                            vpDifficultyLevelMode.Add(md);
                        }
                        else if (node.Name == "Exclusions")
                        {
                            foreach (XmlNode nd in node)
                            {
                                // Duplicates are kept, and children with other names are skipped.
                                if (nd.Name == "Exclusion") vpExclusionWords.Add(nd.InnerText);
                            }
                        }
                        else if (node.Name == "AudioLimits")
                        {
                            foreach (XmlNode nd in node)
                            {
                                if (nd.Name == "AudioLimit")
                                {
                                    // An AudioLimit without a mode attribute is skipped entirely.
                                    if (nd.Attributes["mode"] != null)
                                    {
                                        string smode = nd.Attributes["mode"].Value;
                                        VDifficultyAudioLimit VDAL = new VDifficultyAudioLimit();
                                        foreach (XmlNode ndlim in nd)
                                        {
                                            // Unknown child names are ignored, and a limit that
                                            // doesn't appear stays 0.
                                            switch (ndlim.Name)
                                            {
                                                case "RmsLow":
                                                    // Unlike the mode weights, these use float.Parse, so
                                                    // malformed text makes the whole load return false.
                                                    VDAL.RmsLow = float.Parse(ndlim.InnerText, CultureInfo.InvariantCulture);
                                                    break;
                                                case "RmsHigh":
                                                    VDAL.RmsHigh = float.Parse(ndlim.InnerText, CultureInfo.InvariantCulture);
                                                    break;
                                                case "Snr":
                                                    VDAL.Snr = float.Parse(ndlim.InnerText, CultureInfo.InvariantCulture);
                                                    break;
                                                case "Clip":
                                                    VDAL.Clip = float.Parse(ndlim.InnerText, CultureInfo.InvariantCulture);
                                                    break;
                                            }
                                        }
                                        // Dictionary.Add throws ArgumentException on a repeated
                                        // mode, even one from a different matched DifficultyLevels
                                        // element. The catch turns that into false, leaving the
                                        // entries added so far in place.
                                        vpAudioLimits.Add(smode, VDAL);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch { return false; }
            // Also returned when no DifficultyLevels element was found at all, in which case every
            // list is empty and the scalars are unchanged.
            return true;
        }

        /// <summary>
        /// Difficulty Level by Id from list inside class
        /// </summary>
        /// <param name="key">Difficulty level identification (1,2,3...)</param>
        /// <returns>Difficulty level (Id, text to show...)</returns>
        public VDifficultyLevel vmGetDifficultyLevel(int key)
        {
            // Returns null when no level has this id. It throws if vpDifficultyLevel is null,
            // which is the case before any successful load reaches list creation and after
            // Dispose.
            VDifficultyLevel oLevel = vpDifficultyLevel.Find(x => x.vpID == key);
            return oLevel;
        }

        ///<summary>Dispose</summary>
        public void Dispose()
        {
            // Only these strings and the level list are cleared; the modes, exclusion words and
            // audio limits stay referenced.
            vpType = null;
            vpDifficultyFile = null;
            //Dispose List<VDifficultyLevel>
            if (vpDifficultyLevel != null)
            {
                // Walking from the end keeps the remaining indices valid while each item is
                // removed. For 3 levels it visits indices 2, 1, 0.
                for (int i = vpDifficultyLevel.Count - 1; i > -1; i--)
                {
                    VDifficultyLevel VDiffLevel = vpDifficultyLevel[i];
                    vpDifficultyLevel.Remove(VDiffLevel);
                    VDiffLevel.Dispose(); VDiffLevel = null;
                }
                vpDifficultyLevel = null;
            }
        }
    }

    /// <summary>
    /// Filled from the RmsLow, RmsHigh, Snr and Clip children of an AudioLimit element; any child
    /// that is missing leaves its field at 0.
    /// </summary>
    public class VDifficultyAudioLimit
    {
        public float RmsLow;
        public float RmsHigh;
        public float Snr;
        public float Clip;

    }
    /// <summary>
    /// This represents difficulty mode
    /// </summary>
    public class VDifficultyLevelMode
    {
        /// <summary>
        ///  mode type
        /// </summary>
        public string vpType { get; set; }

        /// <summary>
        /// Get/Set Completeness Weight
        /// </summary>
        public float vpCompletenessWeight { get; set; }

        /// <summary>
        /// Get/Set Sufficiency Weight
        /// </summary>
        public float vpSufficiencyWeight { get; set; }

        /// <summary>
        /// Get/Set Accuracy Weight
        /// </summary>
        public float vpAccuracyWeight { get; set; }

        /// <summary>
        /// Get/Set Fluency Weight
        /// </summary>
        public float vpFluencyWeight { get; set; }

        /// <summary>
        /// Get/Set Rhythm Weight
        /// </summary>
        public float vpRhythmWeight { get; set; }

    }
    ///<summary>
    ///This represents a Difficult Level
    ///</summary>
    public class VDifficultyLevel : IDisposable
    {
        ///<summary>Identification Key</summary>
        public int vpID { get; set; }

        /// <summary>
        /// Read from the required percentFA attribute; a missing or non-integer value fails the
        /// whole load.
        /// </summary>
        public int vpPercentFA { get; set; }

        /// <summary>Word Score Threshould</summary>
        public int vpWordScoreThreshould { get; set; }

        ///<summary>Phoneme Threshould </summary>
        public float vpPhonemeThreshould { get; set; }

        ///<summary>Utilizado como limitante en el proceso de calculo de WPM</summary>
        public float vpWPMThreshold { get; set; }

        /// <summary>
        /// Read from the optional pps_threshold attribute, defaulting to 1 through the constructor.
        /// </summary>
        public float vpPPSThreshold { get; set; }

        ///<summary>Text assigned to display (ex: Nivel1)</summary>
        public string vpText { get; set; }


        ///<summary>Dispose Method</summary>
        public void Dispose()
        {
            vpText = null;
        }

        ///<summary>Default constructor</summary>
        public VDifficultyLevel()
        {
            // These defaults of 1, not 0, are what a level gets when the XML omits WPM_Threshold
            // or pps_threshold.
            vpWPMThreshold = 1;
            vpPPSThreshold = 1;
        }

    }
}
