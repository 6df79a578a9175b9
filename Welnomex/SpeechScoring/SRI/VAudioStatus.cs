using System.Xml.Serialization;
using System.ComponentModel;

namespace Welnomex.SpeechScoring.SRI
{
    /// <summary>
    /// Status of the input signal
    /// </summary>
    public enum VEnumAudioVolume
    {
        /// <summary>
        /// Invalid volume
        /// </summary>
        [XmlEnum("-1"),Description("Invalid volume")]
        Invalid = -1,
        /// <summary>
        /// Normal volume
        /// </summary>
        [XmlEnum("0"),Description("Normal volume")]
        Normal = 0,
        /// <summary>
        /// Low volume
        /// </summary>
        [XmlEnum("1"),Description("Low volume")]
        Low = 1,
        /// <summary>
        /// High volume
        /// </summary>
        [XmlEnum("2"), Description("High volume")]
        High = 2,
    };

    /// <summary>
    /// Status of the input signal
    /// </summary>
    public enum VEnumAudioClipped
    {
        /// <summary>
        /// Invalid clipped
        /// </summary>
        [XmlEnum("-1"), Description("Invalid clipped")]
        Invalid = -1,
        /// <summary>
        /// Normal clipped
        /// </summary>
        [XmlEnum("0"), Description("Normal clipped")]
        Normal = 0,
        /// <summary>
        /// High clipped
        /// </summary>
        [XmlEnum("1"), Description("High clipped")]
        High = 1,
    };

    /// <summary>
    /// Signal to noise ratio of the input signal
    /// </summary>
    public enum VEnumAudioSNR
    {
        /// <summary>
        /// Invalid SNR
        /// </summary>
        [XmlEnum("-1"), Description("Invalid SNR")]
        Invalid = -1,
        /// <summary>
        /// Normal has an empty description, so any display text looked up for it comes back blank.
        /// The XML value "0" still maps to it, and the numeric values -1, 0 and 1 line up with the
        /// strings.
        /// </summary>
        [XmlEnum("0"), Description("")]
        Normal = 0,
        /// <summary>
        /// High noise
        /// </summary>
        [XmlEnum("1"), Description("High noise")]
        HighNoise = 1,
    };

    /// <summary>
    /// Volume of background noise in the input signal
    /// </summary>
    public enum VEnumAudioRMS
    {
        /// <summary>
        /// Invalid volume
        /// </summary>
        [XmlEnum("-2"), Description("Invalid volume")]
        Invalid = -2,
        /// <summary>
        /// Low volume
        /// </summary>
        [XmlEnum("-1"), Description("Low volume")]
        Low = -1,
        /// <summary>
        /// Normal volume
        /// </summary>
        [XmlEnum("0"), Description("Normal volume")]
        Normal = 0,
        /// <summary>
        /// High volume
        /// </summary>
        [XmlEnum("1"), Description("High volume")]
        High = 1,
    };
}
