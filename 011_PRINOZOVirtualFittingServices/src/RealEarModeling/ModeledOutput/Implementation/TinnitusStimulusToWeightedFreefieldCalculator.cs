/*
 * Turns a modeled real-ear stimulus spectrum into one overall free-field level in dBA. The
 * stimulus is adapted onto the grid of a fixed real-ear-to-free-field table, that table is
 * subtracted and a fixed A-weighting table is added. The per-frequency dB results are then
 * power-summed into a single figure. Both tables are static spectra on
 * SpectrumDefinition.Broadband100, built on first access through ThreadSafe.LazyInit into their
 * backing fields. The class keeps no other state, so calls need no set order.
 */
using System;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput.Implementation
{
    public static class TinnitusStimulusToWeightedFreefieldCalculator
    {
        /// <summary>
        /// Backing fields for the lazily built tables; they are filled through the properties below
        /// and should not be read directly.
        /// </summary>
        private static Spectrum _realEarToFreefieldTransform;
        private static Spectrum _aWeightTransform;

        /// <summary>
        /// The input is in dB per frequency. The result is a dB value obtained by energy addition,
        /// not by averaging the bins.
        /// </summary>
        public static double GetOverallFreefieldLevelInDbA(Spectrum modeledRealEarStimulus)
        {
            // The argument is checked before any spectrum arithmetic runs.
            modeledRealEarStimulus.ThrowIfNull("modeledRealEarStimulus");

            // The stimulus is brought onto the transform's own definition first, so both operands
            // of the subtraction and addition use the same frequency grid, Broadband100.
            var weightedSpectrum =
                modeledRealEarStimulus.AdaptWithInterpolation(RealEarToFreefieldTransform.Definition)
                                      - RealEarToFreefieldTransform //real to freefield
                                      + AWeightTransform; //a weighting

            // Accumulates linear power, since dB values cannot be added directly.
            var powerSumOfFrequencies = 0.0;

            foreach (var frequency in weightedSpectrum.Definition.Frequencies)
            {
                var dbValue = weightedSpectrum[frequency];
                // Converts each dB bin to relative power with 10^(dB/10); for example, 60 dB
                // becomes 1,000,000.
                var pressureSquaredValue = Math.Pow(10, dbValue/10);

                powerSumOfFrequencies += pressureSquaredValue;
            }

            // Converts the power sum back to dB. For two bins of 60 dB each, the sum is 2,000,000
            // and 10·log10 of that is about 63.01 dB, so two equal bins add about 3 dB. With no
            // frequencies the sum stays 0, and Math.Log10(0) yields negative infinity.
            return 10 * Math.Log10(powerSumOfFrequencies);

        }

        /// <summary>
        /// Internal, so code in the same assembly can reuse the same table; the result is always
        /// defined on Broadband100.
        /// </summary>
        internal static Spectrum RealEarToFreefieldTransform
        {
            get
            {
                // The spectrum is built by the lambda and stored in the static field through
                // ThreadSafe.LazyInit. Values are listed in the order of the Broadband100
                // definition, and the last entries repeat a constant value.
                return ThreadSafe.LazyInit(ref _realEarToFreefieldTransform, () => new Spectrum(new double[]
                                                                                    {
                                                                                        -0.600000023841858, 0.100000001490116, 1.94111180305481, 1.89999997615814, 1.89999997615814, 1.18999969959259,
                                                                                        0.91179233789444, 0.800000011920928, 1.69731998443604, 2.5, 2.62813758850098, 2.74511790275574,
                                                                                        3.14953231811523, 3.80997753143311, 4.42483711242676, 5.0, 6.8746223449707, 8.64206314086914,
                                                                                        10.3139190673828, 11.8999996185303, 12.8401918411255, 13.7366371154785, 14.5932273864746, 15.4133558273315,
                                                                                        16.2000007629395, 16.2678813934326, 16.3332023620605, 16.3961448669434, 16.456880569458, 16.5155563354492,
                                                                                        16.5723075866699, 16.4483776092529, 16.1521148681641, 15.8646974563599, 15.5856113433838, 15.3143882751465,
                                                                                        15.0505971908569, 14.7938404083252, 14.5437545776367, 14.3000001907349, 13.9680261611938, 13.6440525054932,
                                                                                        13.3277025222778, 13.0186252593994, 12.7164945602416, 12.4210042953491, 12.1318693161011, 11.8488216400146,
                                                                                        11.5716104507446, 11.3000001907349, 10.6145257949829, 9.94236373901367, 9.28300476074219, 8.63597106933594,
                                                                                        8.00081062316895, 7.37709426879883, 6.76441812515259, 6.16239786148071, 5.57066917419434, 4.9888858795166,
                                                                                        4.41671943664551, 3.85385656356812, 3.29999995231628, 3.18793177604675, 3.07760095596313, 2.96895480155945,
                                                                                        2.86194229125977, 2.75651550292969, 2.6526277065277, 2.55023455619812, 2.449294090271, 2.34976530075073,
                                                                                        2.25160956382751, 2.15478897094727, 2.05926823616028, 1.96501278877258, 1.8719893693924, 1.8719893693924,
                                                                                        1.8719893693924, 1.8719893693924, 1.8719893693924, 1.8719893693924, 1.8719893693924, 1.8719893693924,
                                                                                        1.8719893693924, 1.8719893693924, 1.8719893693924, 1.8719893693924, 1.8719893693924, 1.8719893693924,
                                                                                        1.8719893693924, 1.8719893693924, 1.8719893693924, 1.8719893693924, 1.8719893693924, 1.8719893693924,
                                                                                        1.8719893693924, 1.8719893693924, 1.8719893693924, 1.8719893693924
                                                                                    }, SpectrumDefinition.Broadband100));
            }
        }

        /// <summary>
        /// Added after the real-to-free-field subtraction, it shares the same Broadband100 grid, so
        /// the sum needs no further adaptation.
        /// </summary>
        internal static Spectrum AWeightTransform
        {
            get
            {
                // Like the other table, it is built lazily into its static field; the values
                // follow Broadband100 order, and the final entries repeat one value.
                return ThreadSafe.LazyInit(ref _aWeightTransform, () => new Spectrum(new double[]
                                                                         {
                                                                             -19.1, -10.9, -7.1609, -4.8, -3.2,
                                                                             -2.2, -1.4471, -0.8, -0.4, 0.0,
                                                                             0.24, 0.48, 0.6571, 0.7714, 0.8857,
                                                                             1.0, 1.05, 1.1, 1.15, 1.2,
                                                                             1.22, 1.24, 1.26, 1.28, 1.3,
                                                                             1.2846, 1.2692, 1.2538, 1.2385, 1.2231,
                                                                             1.2077, 1.1882, 1.1647, 1.1412, 1.1176,
                                                                             1.0941, 1.0706, 1.0471, 1.0235, 1.0,
                                                                             0.95, 0.9, 0.85, 0.8, 0.75,
                                                                             0.7, 0.65, 0.6, 0.55, 0.5,
                                                                             0.4538, 0.4077, 0.3615, 0.3154, 0.2692,
                                                                             0.2231, 0.1769, 0.1308, 0.0846, 0.0385,
                                                                             -0.0077, -0.0538, -0.1, -0.1659, -0.2308,
                                                                             -0.2947, -0.3577, -0.4197, -0.4808, -0.541,
                                                                             -0.6004, -0.659, -0.7167, -0.7737, -0.8298,
                                                                             -0.8853, -0.94, -0.994, -1.0473, -1.1,
                                                                             -1.1779, -1.2549, -1.331, -1.4061, -1.4804,
                                                                             -1.5537, -1.6263, -1.698, -1.7689, -1.839,
                                                                             -1.9083, -1.9769, -2.0447, -2.1118, -2.1782,
                                                                             -2.1782, -2.1782, -2.1782, -2.1782, -2.1782
                                                                         }, SpectrumDefinition.Broadband100));
            }
        }
    }
}
