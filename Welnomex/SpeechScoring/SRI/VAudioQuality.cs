/*
 * Holds audio quality in two forms: raw float measurements that only the JSON serializer reads and
 * writes (as snr, volume, clipped, rms and trunc), and enum grades that only the XML serializer
 * writes. The attributes hide each form from the other serializer. vmCheckLimit derives the snr,
 * clipped and rms grades from the floats, so it has to run after the floats are set and before the
 * XML form is used. The volume grade is not touched by vmCheckLimit and keeps whatever was
 * assigned to it.
 */
using System;
using System.Xml.Serialization;
using Pathfinding.Serialization.JsonFx;


namespace Welnomex.SpeechScoring.SRI
{
    [Serializable]
    [XmlRoot("AudioQuality", Namespace="http://speechscoring.example/speechscoring")]
    public class VAudioQuality 
    {
        [JsonIgnore]
        [XmlElement("Volume")]
        public VEnumAudioVolume volume { get; set; }
        [JsonIgnore]
        [XmlElement("SNR")]
        public VEnumAudioSNR snr { get; set; }
        [JsonIgnore]
        [XmlElement("Clipped")]
        public VEnumAudioClipped clipped { get; set; }
        [JsonIgnore]
        [XmlElement("RMS")]
        public VEnumAudioRMS rms { get; set; } 
       
        [JsonName("snr")]
        [XmlIgnore]
        public float snrABS { get; set; }
        [JsonName("volume")]
        [XmlIgnore]
        public float volumeABS { get; set; }
        [JsonName("clipped")]
        [XmlIgnore]
        public float clippedABS { get; set; }
        [XmlIgnore]
        [JsonName("rms")]
        public float rmsABS { get; set; }
        [JsonName("trunc")]
        [XmlIgnore]
        public int trunc { get; set; }   


        /// <summary>
        /// Check limits and set Enums value
        /// </summary>
        /// <param name="snrLimit">Snr Limit</param>
        /// <param name="clipLimit">Clipping Limit</param>
        /// <param name="rmsLow">Rms Low Limit</param>
        /// <param name="rmsHigh">Rms High Limit</param>
        public void vmCheckLimit(float snrLimit, float clipLimit, float rmsLow, float rmsHigh)
        {
            // The comparison is strict, so a value equal to the limit counts as noisy: with
            // snrLimit 10, an snrABS of 10 gives HighNoise and 10.5 gives Normal.
            if (this.snrABS > snrLimit) this.snr=VEnumAudioSNR.Normal;
            else this.snr= VEnumAudioSNR.HighNoise;


            // A value equal to the limit still counts as Normal: with clipLimit 0.01, a clippedABS
            // of 0.01 gives Normal and 0.02 gives High.
            if (this.clippedABS <= clipLimit) this.clipped = VEnumAudioClipped.Normal;
            else this.clipped = VEnumAudioClipped.High;

            // Low is tested before High, and both bounds are inclusive for Normal: with rmsLow
            // 0.05 and rmsHigh 0.5, a value of 0.04 gives Low, 0.5 gives Normal and 0.6 gives
            // High.
            if (this.rmsABS < rmsLow)  this.rms = VEnumAudioRMS.Low;
            else if (this.rmsABS > rmsHigh) this.rms = VEnumAudioRMS.High;
            else this.rms = VEnumAudioRMS.Normal;
        }

    }

   
}
