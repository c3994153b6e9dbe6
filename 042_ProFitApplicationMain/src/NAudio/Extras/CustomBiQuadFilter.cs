/*
 * A second-order recursive filter set up as a peaking equalizer. The static factory computes
 * coefficients from sample rate, centre frequency, Q and gain, and divides them by the leading
 * feedback term. Transform then runs each sample through the difference equation, keeping the last
 * two inputs and outputs as state between calls.
 */
using System;

namespace NAudio.Extras
{
    internal class CustomBiQuadFilter
    {
        private readonly float _maxDbGain;

        /// <summary>
        /// a0 to a2 hold the normalised feedforward terms and a3, a4 the normalised feedback terms.
        /// </summary>
        private double a0, a1, a2, a3, a4;
        private float x1, x2, y1, y2;

        private CustomBiQuadFilter(float maxDbGain)
        {
            _maxDbGain = maxDbGain;
            x1 = x2 = 0;
            y1 = y2 = 0;
        }

        public float Transform(float inSample)
        {
            var result = a0 * inSample + a1 * x1 + a2 * x2 - a3 * y1 - a4 * y2;
            x2 = x1;
            x1 = inSample;
            y2 = y1;
            y1 = (float)result;

            return y1;
        }

        // Based on the Peaking EQ from http://www.musicdsp.org/files/Audio-EQ-Cookbook.txt
        private void SetCoefficients(double aa0, double aa1, double aa2, double b0, double b1, double b2)
        {
            a0 = b0 / aa0;
            a1 = b1 / aa0;
            a2 = b2 / aa0;
            a3 = aa1 / aa0;
            a4 = aa2 / aa0;
        }

        public void SetPeakingEq(float sampleRate, float centreFrequency, float q, float dbGain)
        {
            var w0 = 2 * Math.PI * centreFrequency / sampleRate;
            var cosW0 = Math.Cos(w0);
            var alpha = Math.Sin(w0) / (2 * q);
            // With dbGain 0, a is 1, so numerator and denominator match and the filter passes
            // samples unchanged; maxDbGain 40 with dbGain 20 gives a ≈ 3.16.
            var a = Math.Pow(10, dbGain / _maxDbGain);

            SetCoefficients(1 + (alpha / a), -2 * cosW0, 1 - (alpha / a), 1 + (alpha * a), -2 * cosW0, 1 - (alpha * a));
        }

        public static CustomBiQuadFilter PeakingEQ(float sampleRate, float centreFrequency, float q, float dbGain, float maxDbGain)
        {
            var c = new CustomBiQuadFilter(maxDbGain);
            c.SetPeakingEq(sampleRate, centreFrequency, q, dbGain);

            return c;
        }
    }
}
