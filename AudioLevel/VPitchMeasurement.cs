/*
 * Turns a block of 16-bit samples into a gain factor based on how loud its voiced parts are.
 * vmCheckRMS cuts the input into 200-sample frames. vmFrameRMSCalculate filters each frame with
 * vmLowPass2000, keeps it beside the previous filtered frame in a 400-sample window, and scores
 * its periodicity with vmCalcRxy. Frames scoring above 0.85 contribute their mean square to a
 * level that is compared with the caller's thresholds. All buffers and filter histories are
 * static, so state carries from frame to frame and across calls, and concurrent calls share it.
 */
using System;

namespace AudioLevel
{
    public static class VPitchMeasurement
    {
        /// <summary>
        /// Lag range in samples searched for periodicity. cPmax must not exceed cFrameSize, because
        /// Rxy has cFrameSize entries.
        /// </summary>
        private const int cPmin = 40;   
        private const int cPmax = 200;
        private const int cFrameSize = 200;
        private const double cLimitVoicing = 0.85;

        /// <summary>
        /// Two-frame sliding windows: indices 0-199 hold the previous frame and 200-399 the current
        /// one.
        /// </summary>
        private static double[] FramesBuffer = new double[cFrameSize * 2];
        private static double[] FilteredFramesBuffer = new double[cFrameSize * 2];

        /// <summary>
        /// Recursive filter history: mb holds recent inputs and ma recent outputs. ma[0] is never
        /// read.
        /// </summary>
        private static double[] ma = new double[9];
        private static double[] mb = new double[9];

        /// <summary>
        /// Minimum count of voiced frames needed before any correction is returned.
        /// </summary>
        public static int vpThresholdDesision { get; set; }
        /// <summary>
        /// Upper and lower clamps on the returned gain.
        /// </summary>
        public static double vpMaxCorrection { get; set; }
        public static double vpMinCorrection { get; set; }

        static VPitchMeasurement()
        {
            vpThresholdDesision = 30;
            vpMaxCorrection = 2;
            vpMinCorrection = 0.7;
        }

        public static double vmCheckRMS(short[] input, double thresholdLow, double thresholdHigh)
        {
            double[] Voicing;
            double[] RMS;

            vmRMSCalculate(input, out Voicing, out RMS);

            double sumRMS = 0;
            double rmsMax = 0;
            int vCount = 0;
            for (int i = 0; i < RMS.Length; i++)
            {
                if (Voicing[i] > cLimitVoicing)
                {
                    sumRMS += RMS[i];
                    vCount += 1;
                }
                if (RMS[i] > rmsMax)
                    rmsMax = RMS[i];
            }

            // For example, 8000 samples give 40 frames; if only 25 are voiced, the defaults return
            // 1.
            if (vCount < vpThresholdDesision)
                return 1;

            // Averages the voiced frames' mean squares, then takes the square root to get an RMS
            // level in sample units.
            sumRMS = Math.Sqrt(sumRMS / vCount);
            double rate = 1;

            // Example: thresholdLow 1000 with level 400 gives 2.5, clamped to 2; thresholdHigh
            // 3000 with level 5000 gives 0.6, raised to 0.7. A level between the thresholds
            // returns 1.
            if (sumRMS < thresholdLow)
            {
                rate = thresholdLow / sumRMS;
                if (rate > vpMaxCorrection)
                    rate = vpMaxCorrection;
            }
            else if (sumRMS > thresholdHigh)
            {
                rate = thresholdHigh / sumRMS;
                if (rate < vpMinCorrection)
                    rate = vpMinCorrection;
            }
            return rate;
        }

        private static void vmRMSCalculate(short[] input, out double[] voicing, out double[] RMS)
        {
            // Integer division drops a trailing partial frame, so 1050 samples give 5 frames.
            // Fewer than 200 samples give empty arrays.
            int vCount = input.Length / cFrameSize;
            voicing = new double[vCount];
            RMS = new double[vCount];

            // The second filter stage's state starts at zero on each call but carries across
            // frames within the call.
            double x11 = 0;
            double y11 = 0;

            short[] frame = new short[cFrameSize];

            for (int i = 0; i < vCount; i++)
            {
                for (int j = 0; j < cFrameSize; j++)
                {
                    frame[j] = input[i * cFrameSize + j];
                }

                double v = 0;
                double r = 0;
                vmFrameRMSCalculate(frame, ref v, ref r, ref x11, ref y11);
                voicing[i] = v;
                RMS[i] = r;
            }
        }

        /// <summary>
        /// Voicing is the largest normalized correlation at lags cPmin..cFrameSize-1. FRMS is the
        /// mean square of the window's older half, so RMS[i] describes the frame before frame i.
        /// </summary>
        private static void vmFrameRMSCalculate(short[] input, ref double Voicing, ref double FRMS, ref double x11, ref double y11)
        {
            int i;

            double[] LP2000Frame = new double[cFrameSize];
            double voicingMax;
            double[] Rxy = new double[cFrameSize];

            for (i = 0; i < cFrameSize; i++)
            {
                FramesBuffer[i] = FramesBuffer[i + cFrameSize];
            }
            for (i = 0; i < cFrameSize; i++)
            {
                FramesBuffer[i + cFrameSize] = input[i];
            }

            // The filter takes the current frame, the second half of the window.
            vmLowPass2000(new ArraySegment<double>(FramesBuffer, cFrameSize, cFrameSize).ToArray(), ref LP2000Frame, ref x11, ref y11);

            for (i = 0; i < cFrameSize; i++)
            {
                FilteredFramesBuffer[i] = FilteredFramesBuffer[i + cFrameSize];
            }
            for (i = 0; i < cFrameSize; i++)
            {
                FilteredFramesBuffer[i + cFrameSize] = LP2000Frame[i];
            }

            vmCalcRxy(FilteredFramesBuffer, ref Rxy);
            // Starting at -1 means a window with zero energy, which vmCalcRxy scores as -1, can
            // never pass cLimitVoicing.
            voicingMax = -1;
            for (i = cPmin; i < cFrameSize; i++)
            {
                if (Rxy[i] > voicingMax)
                {
                    voicingMax = Rxy[i];
                }
            }

            // vmCalcRxy has already subtracted the window mean in place, so these are squares of
            // mean-removed values.
            double rmsSum = 0;
            for (i = 0; i < cFrameSize; i++)
            {
                rmsSum += FilteredFramesBuffer[i] * FilteredFramesBuffer[i];
            }

            Voicing = voicingMax;
            FRMS = rmsSum / cFrameSize;
        }

        /// <summary>
        /// Applies an eighth-order recursive filter, with fir_n as numerator and fir_d as
        /// denominator, then a DC-removing stage y[n] = x[n] - x[n-1] + 0.99 y[n-1]. x11 and y11
        /// hold the last input and output of that second stage.
        /// </summary>
        private static void vmLowPass2000(double[] input, ref double[] output, ref double x11, ref double y11)
        {
            int k;
            double temp;
            double result;

            double[] fir_d = new double[] { 1.000000000000, -5.210618993600, 12.247704449000, -16.839133360000, 14.754863955000,
                                             -8.413443400900, 3.043036298600, -0.637284128030, 0.059191036710 };
            double[] fir_n = new double[] { 0.012373885455, -0.044419736447, 0.085318829734, -0.110014488380, 0.117798876180,
                                             -0.110014488380, 0.085318829734, -0.044419736447, 0.012373885455 };

            for (k = 0; k < cFrameSize; k++)
            {
                mb[0] = input[k];
                result = mb[0] * fir_n[0];
                result += mb[1] * fir_n[1];
                result += mb[2] * fir_n[2];
                result += mb[3] * fir_n[3];
                result += mb[4] * fir_n[4];
                result += mb[5] * fir_n[5];
                result += mb[6] * fir_n[6];
                result += mb[7] * fir_n[7];
                result += mb[8] * fir_n[8];
                // Shifting after the numerator sum leaves mb[1..8] holding the eight previous
                // inputs for the next sample.
                mb[8] = mb[7];
                mb[7] = mb[6];
                mb[6] = mb[5];
                mb[5] = mb[4];
                mb[4] = mb[3];
                mb[3] = mb[2];
                mb[2] = mb[1];
                mb[1] = mb[0];
                result -= ma[1] * fir_d[1];
                result -= ma[2] * fir_d[2];
                result -= ma[3] * fir_d[3];
                result -= ma[4] * fir_d[4];
                result -= ma[5] * fir_d[5];
                result -= ma[6] * fir_d[6];
                result -= ma[7] * fir_d[7];
                result -= ma[8] * fir_d[8];
                output[k] = result;
                ma[8] = ma[7];
                ma[7] = ma[6];
                ma[6] = ma[5];
                ma[5] = ma[4];
                ma[4] = ma[3];
                ma[3] = ma[2];
                ma[2] = ma[1];
                ma[1] = result;
            }

            for (k = 0; k < cFrameSize; k++)
            {
                temp = output[k] - x11 + 0.99 * y11;
                x11 = output[k];
                y11 = temp;
                output[k] = temp;
            }
        }

        /// <summary>
        /// Removes the window mean in place. Then, for each lag j, it correlates in_w[0..199] with
        /// in_w[j..j+199] and divides by the square root of both energies, giving a value in [-1,
        /// 1].
        /// </summary>
        private static void vmCalcRxy(double[] in_w, ref double[] Rxy_tmp)
        {
            int i, j;
            double average = 0;
            for (i = 0; i < cFrameSize * 2; i++)
            {
                average += in_w[i];
            }
            average /= (cFrameSize * 2);
            for (i = 0; i < cFrameSize * 2; i++)
            {
                in_w[i] -= average;
            }

            double E1 = 0;
            // Starts one sample behind the first lag, so the update inside the loop can slide it
            // forward.
            for (i = cPmin - 1; i < cPmin - 1 + cFrameSize; i++)
            {
                E1 += (in_w[i]) * (in_w[i]);
            }

            double E0_min = 0;
            for (i = 0; i < cFrameSize; i++)
            {
                E0_min += in_w[i] * in_w[i];
            }

            for (i = 0; i < cPmin; i++)
            {
                Rxy_tmp[i] = 0;
            }

            for (j = cPmin; j < cPmax; j++)
            {
                Rxy_tmp[j] = 0;
                for (i = 0; i < cFrameSize; i++)
                {
                    Rxy_tmp[j] += in_w[i] * in_w[j + i];
                }

                // Drops in_w[j-1] and adds in_w[j+199], so at j=40 the energy window moves from
                // 39..238 to 40..239. The largest index read is 398.
                E1 = E1 - in_w[j - 1] * in_w[j - 1] + in_w[cFrameSize + j - 1] * in_w[cFrameSize + j - 1];

                // A silent segment has zero energy, so -1 is stored instead of dividing by zero.
                if (E0_min == 0 || E1 == 0)
                    Rxy_tmp[j] = -1;
                else
                    Rxy_tmp[j] = Rxy_tmp[j] / Math.Sqrt(E0_min * E1);
            }
        }
    }
}
