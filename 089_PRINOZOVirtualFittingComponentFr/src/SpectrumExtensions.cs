/*
 * Converts third-octave spectra to 100 Hz bandwidth and computes pure-tone averages over 500, 1000
 * and 2000 Hz, optionally adding 4000 Hz. The conversion reuses FittingSpectrum. The average looks
 * up each required frequency and gives NaN as soon as one is missing or rejected.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    public static class SpectrumExtensions
    {
        /// <summary>
        /// Converts a Third Octave Bandwidth Spectrum to a 100 Hz Bandwidth Spectrum
        /// </summary>
        public static Spectrum Get100HzBandwidthSpectrum(this Spectrum inputThirdOctaveBandwidth)
        {
            // Speech is used because a Sinusoid stimulus would return the spectrum unconverted;
            // the input spectrum, level, coupler mode and unit do not affect the output.
            return new FittingSpectrum(inputThirdOctaveBandwidth, Bandwidth.ThirdOctave, null, 50, CouplerMode.RealEar,
                InputStimulusType.Speech, LevelUnit.dBSPL).GetOutputSpectrum(Bandwidth.HundredHz);
        }

        public static double GetPureToneAverage<T>(
            this IReadOnlyDictionary<int, T> spectrumData,
            int numberOfPoints,
            System.Func<T, double> doubleConversionFunction,
            System.Predicate<T> isValidPointPredicate = null)
        {
            int[] frequencies;

            // Any count other than 3 uses the four-frequency set that includes 4000 Hz.
            if (numberOfPoints == 3)
            {
                frequencies = new[] { 500, 1000, 2000 };
            }
            else
            {
                frequencies = new[] { 500, 1000, 2000, 4000 };
            }

            var values = new List<double>();

            foreach (int frequency in frequencies)
            {
                var point = spectrumData.FirstOrDefault(x => x.Key == frequency);

                // A missing key yields the default pair with key 0, which cannot match any
                // searched frequency, so this test detects absence.
                if (point.Equals(default(KeyValuePair<int, T>))
                    || isValidPointPredicate != null && !isValidPointPredicate(point.Value))
                {
                    return double.NaN;
                }

                values.Add(doubleConversionFunction(point.Value));
            }

            // Example with 3 points: 30, 40 and 50 dB average to 40.
            return values.Average();
        }

        public static double GetPureToneAverage(this Spectrum spectrum, int numberOfPoints)
        {
            // No predicate is passed, so every point present counts.
            return GetPureToneAverage(spectrum, numberOfPoints, doubleValue => doubleValue);
        }
    }
}
