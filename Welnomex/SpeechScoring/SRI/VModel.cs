/*
 * Holds six settings that XmlSerializer maps to attributes of one XML element rather than child
 * elements.
 */
using System.Xml;
using System.Xml.Serialization;

namespace Welnomex.SpeechScoring.SRI
{
    public class VModel
    {
        #region Properties

        [XmlAttribute()]
        public string key { get; set; }

        [XmlAttribute()]
        public string grammar { get; set; }

        [XmlAttribute()]
        public string package { get; set; }

        [XmlAttribute()]
        public string merge { get; set; }
                
        /// <summary>
        /// This attribute must read true, false, 1 or 0, or deserialization throws.
        /// </summary>
        [XmlAttribute()]
        public bool autoPronounciation { get; set; }

        [XmlAttribute()]
        public string sampleGrammars { get; set; }

        #endregion // Properties
    } // end class

} // end namespace Welnomex.SpeechScoring.SRI
