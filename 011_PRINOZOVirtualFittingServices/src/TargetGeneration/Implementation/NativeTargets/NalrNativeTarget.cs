/*
 * Computes a NAL-R insertion-gain target for one ear from its air-conduction thresholds.
 * GenerateTarget fetches the audiogram, requires points at 500, 1000 and 2000 Hz, interpolates it
 * onto the audiogram spectrum definition and derives one level from the sum of the three
 * thresholds. CalculateNalPoint combines that level with each frequency's threshold, a fixed
 * per-frequency offset and, when the 2 kHz threshold is at least 95, a table offset. The same gain
 * is returned for every input level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.FittingFormulaComponents;

namespace PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.NativeTargets
{
    public class NalrNativeTarget: INalrNativeTarget
    {
        [NeedsDependency]
        private readonly IPatientInformationFeature _patientInformationFeature;

        private readonly IAudiogramSpectrumConverter _audiogramSpectrumConverter;

        private readonly ICategorizedLogger _categorizedLogger;

        /// <summary>
        /// Rows are chosen by the 2 kHz threshold, and columns by position in the NAL-R frequency
        /// list in GenerateTarget.
        /// </summary>
        private static readonly int[][] ProfoundNalROffsetTable =
        {
            new [] {4, 3, 1, 0, -1, -2, -2, -2, -2, -2},
            new [] {6, 4, 2, 0, -2, -3, -3, -3, -3, -3},
            new [] {8, 5, 2, 0, -3, -5, -5, -5, -4, -4},
            new[] {11, 7, 3, 0, -3, -6, -6, -6, -5, -5},
            new[] {13, 8, 4, 0, -4, -8, -8, -8, -6, -6},
            new[] {15, 9, 4, 0, -5, -9, -9, -9, -9, -9}
        };

        public NalrNativeTarget(IAudiogramSpectrumConverter audiogramSpectrumConverter, Logger logger)
        {
            _audiogramSpectrumConverter = audiogramSpectrumConverter.ThrowIfNull(nameof(audiogramSpectrumConverter));
            _categorizedLogger = logger.ThrowIfNull(nameof(logger)).BindCategory();
        }

        public IReadOnlyDictionary<int, Spectrum> GenerateTarget(Side side, IReadOnlyList<int> inputLevels)
        {
            // Get the audiometric thresholds we need
            var audiometricThreshold = _patientInformationFeature.GetConductionThresholdsPreferringAverage(side, FittingFormulaName.Nalr);

            // Null means we have no available thresholds
            if (audiometricThreshold == null)
            {
                throw new InvalidOperationException("No air conduction thresholds");
            }

            var frequencies = audiometricThreshold.Frequencies.ToList();
            // The check runs on the raw audiogram before interpolation, so these three points must
            // be present in the measured data.
            if (!frequencies.Contains(500) || !frequencies.Contains(1000) || !frequencies.Contains(2000))
            {
                throw new InvalidOperationException("Audiogram at 500, 1k and 2k must have valid data points");
            }

            var airConductionThresholds = _audiogramSpectrumConverter.ToSpectrum(audiometricThreshold).AdaptWithInterpolation(AudiogramSpectrum.SpectrumDefinition, InterpolationAlgorithm.Linear, ExtrapolationMethod.HorizontalExtension);

            ExtendCategorizedLogger.Debug(_categorizedLogger, FormattableString.Invariant($"Nalr audiogram {airConductionThresholds.ToString("f3")}"));

            // Nalr fitting using At500 + At1000 + At2000 to calculate nalLevel
            double totalThresholdLevel = airConductionThresholds[500] + airConductionThresholds[1000] + airConductionThresholds[2000];
            // For example, thresholds of 40, 50 and 60 sum to 150, giving 0.05 × 150 = 7.5, while
            // a sum of 200 gives 9 + 0.116 × 20 = 11.32. Both branches give 9 at a sum of 180.
            double audiogramNalLevel = (totalThresholdLevel <= 180.0) ? (0.05 * totalThresholdLevel) : (9 + 0.116 * (totalThresholdLevel - 180));
            double thresholdAt2000 = airConductionThresholds[2000];

            int[] nalrFrequencies = { 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000 };
            int[] nalrColumnIndexes = Enumerable.Range(0, nalrFrequencies.Length).ToArray();
            var nalrFrequencyOffsets = new[] { -17, -8, -3, 1, 1, -1, -2, -2, -2, -2 };

            // The index advances for every NAL-R frequency, whether found or not, so it stays
            // aligned with both the offset array and the table column.
            int nalrFrequencyOffset = 0;

            var reigValues = new Dictionary<int, double>();
            var audiogramFrequencies = airConductionThresholds.Frequencies.ToList();
            foreach (int nalrFrequency in nalrFrequencies)
            {
                // Frequencies absent from the interpolated audiogram get no value and are left out
                // of the result.
                if (audiogramFrequencies.Contains(nalrFrequency))
                {
                    reigValues[nalrFrequency] = CalculateNalPoint(audiogramNalLevel, airConductionThresholds[nalrFrequency], nalrFrequencyOffsets[nalrFrequencyOffset], nalrColumnIndexes[nalrFrequencyOffset], thresholdAt2000);
                }
                nalrFrequencyOffset++;
            }

            var reigSpectrum = new Spectrum(reigValues.Values, new SpectrumDefinition(reigValues.Keys));
            // The target does not depend on input level. Each level gets its own new Spectrum
            // built from the same values and definition.
            return inputLevels.ToDictionary(inputLevel => inputLevel, inputLevel => new Spectrum(reigSpectrum.ValuesList, reigSpectrum.Definition));
        }

        private static double CalculateNalPoint(double audiogramNalLevel, double audiogramThreshold,
            int frequencyOffset, int profoundColumnIndex, double thresholdAt2000)
        {
            int profoundOffset = 0;

            // apply profound offset if Threh2000 > 95 dB
            if (thresholdAt2000 >= 95)
            {
                // calculate the profound row index, maximum row index is 5
                int profoundRowIndex = Math.Min(5, Convert.ToInt32((thresholdAt2000 - 95) / 5));
                // For example, 107 dB gives (107 − 95) / 5 = 2.4, which is row 2. Convert.ToInt32
                // rounds half to even, so 107.5 gives 2.5 and also row 2, while 108 gives row 3.
                // Thresholds of 120 dB and above are capped at row 5.
                profoundOffset = ProfoundNalROffsetTable[profoundRowIndex][profoundColumnIndex];
            }

            // For example, a level of 7.5 and a threshold of 50 at 1000 Hz, with offset 1 and no
            // profound offset, gives 7.5 + 15.5 + 1 = 24.
            return audiogramNalLevel + 0.31 * audiogramThreshold + frequencyOffset + profoundOffset;
        }
    }
}
