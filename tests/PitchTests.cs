/*
 * Checks the gain factor that vmCheckRMS returns for speech, given a low and a high RMS bound.
 * Synthetic 200 Hz tones at 16 kHz set the level. Quiet input is raised, up to the maximum
 * correction; input between the bounds gets 1; loud input is lowered, down to the minimum; and too
 * little voiced input gets 1.
 */
using System;
using AudioLevel;
using Xunit;

namespace SpeechCourse.Tests
{
    public class PitchTests
    {
        /// <summary>A voiced 200 Hz tone at 16 kHz.</summary>
        private static short[] Tone(double amplitude, int samples)
        {
            var signal = new short[samples];
            for (int i = 0; i < samples; i++)
                signal[i] = (short)(amplitude * Math.Sin(2 * Math.PI * 200 * i / 16000));
            return signal;
        }

        [Fact]
        public void GainCorrectionRaisesQuietAndLowersLoudSpeech()
        {
            Assert.Equal(VPitchMeasurement.vpMaxCorrection, VPitchMeasurement.vmCheckRMS(Tone(300, 16000), 1000, 3000));
            // Amplitude 1000 has an RMS of about 707; the expected range 1.3 to 1.5 brackets 1000
            // / 707 ≈ 1.41.
            double raise = VPitchMeasurement.vmCheckRMS(Tone(1000, 16000), 1000, 3000);
            Assert.InRange(raise, 1.3, 1.5);
            Assert.Equal(1, VPitchMeasurement.vmCheckRMS(Tone(2000, 16000), 1000, 3000));
            double lower = VPitchMeasurement.vmCheckRMS(Tone(5000, 16000), 1000, 3000);
            // Amplitude 5000 has an RMS of about 3536; the expected range brackets 3000 / 3536 ≈
            // 0.85.
            Assert.InRange(lower, 0.75, 0.9);
            Assert.Equal(VPitchMeasurement.vpMinCorrection, VPitchMeasurement.vmCheckRMS(Tone(20000, 16000), 1000, 3000));
        }

        [Fact]
        public void TooFewVoicedFramesGiveNoCorrection()
        {
            // 25 frames of 200 samples are under the 30 voiced frames needed.
            Assert.Equal(1, VPitchMeasurement.vmCheckRMS(Tone(300, 5000), 1000, 3000));
            var random = new Random(1);
            var noise = new short[16000];
            for (int i = 0; i < noise.Length; i++)
                noise[i] = (short)random.Next(-3000, 3000);
            // Uniform noise from a fixed seed is expected to give no correction, just like the
            // short tone.
            Assert.Equal(1, VPitchMeasurement.vmCheckRMS(noise, 1000, 3000));
        }
    }
}
