using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.FittingFormulaComponents;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.NativeTargets
{
    /// <summary>
    /// Generates a WFA target with native input levels.
    /// </summary>
    public class WfaNativeTarget : IWfaNativeTarget
    {
        [NeedsDependency]
        private readonly IPatientInformationFeature _patientInformationFeature;

        private readonly IAudiogramSpectrumConverter _audiogramSpectrumConverter;

        [SubMembersNeedDependencies]
        private readonly INalrNativeTarget _nalrNativeTarget;

        private readonly ICategorizedLogger _categorizedLogger;

        /// <summary>
        /// Initializes a new instance of the <see cref="WfaNativeTarget"/> class.
        /// </summary>
        /// <param name="audiogramSpectrumConverter">The audiogram value to spectrum converter.</param>
        /// <param name="nalrNativeTarget">The NAL-R native target service.</param>
        /// <param name="logger">The logger.</param>
        /// <exception cref="System.ArgumentNullException">
        /// Thrown when any of the arguments are null.
        /// </exception>
        public WfaNativeTarget(IAudiogramSpectrumConverter audiogramSpectrumConverter, INalrNativeTarget nalrNativeTarget, Logger logger)
        {
            _audiogramSpectrumConverter = audiogramSpectrumConverter.ThrowIfNull(nameof(audiogramSpectrumConverter));
            _nalrNativeTarget = nalrNativeTarget.ThrowIfNull(nameof(nalrNativeTarget));
            _categorizedLogger = logger.ThrowIfNull(nameof(logger)).BindCategory();
        }

        /// <summary>
        /// Generates a WFA target for a set of input levels.
        /// </summary>
        /// <param name="side">The patient side.</param>
        /// <param name="inputLevels">The input levels.</param>
        /// <returns>
        /// Returns native targets indexed by input level and that implements rule-based adjustments from the Elroto
        /// EpiSound draft documentation.
        /// </returns>
        /// <exception cref="System.InvalidOperationException">
        /// Thrown when there are no air conduction thresholds for the patient and hearing loss interpretation.
        /// </exception>
        public IReadOnlyDictionary<int, Spectrum> GenerateTarget(Side side, IReadOnlyList<int> inputLevels)
        {
            // The averaged thresholds for the WFA formula are preferred, and a null result is
            // treated as fatal below.
            var airConductionThresholds = _patientInformationFeature.GetConductionThresholdsPreferringAverage(side,
                FittingFormulaName.Wfa);

            if (airConductionThresholds == null)
            {
                throw new InvalidOperationException("Air conduction thresholds undefined.");
            }

            // Interpolates onto the standard audiogram frequencies, so the offset checks below can
            // find 250, 500, 1000, 1500 and 2000 Hz even if those were not measured.
            var audiogram = _audiogramSpectrumConverter.ToSpectrum(airConductionThresholds)
                .AdaptWithInterpolation(AudiogramSpectrum.SpectrumDefinition);

            _categorizedLogger.Debug($"WFA audiogram {airConductionThresholds.ToString("f3")}");

            var airConductionFrequencies = audiogram.Frequencies.ToList();

            // The NAL-R target is the base prescription that every offset below adjusts.
            var nalrData = _nalrNativeTarget.GenerateTarget(side, inputLevels);
            // Only the first input level's NAL-R gain is used. First() throws if NAL-R returns no
            // entries, for example when inputLevels is empty.
            var nalrTarget = nalrData.First();
            var nalrTargetSpectrum = nalrTarget.Value;

            // Copies the gain into a mutable map keyed by frequency, so each offset can change one
            // frequency in place.
            var realEarInsertionGain = nalrTargetSpectrum.Frequencies.ToDictionary(frequency => frequency,
                frequency => nalrTargetSpectrum[frequency]);

            // Apply 250Hz offset
            if (airConductionFrequencies.Contains(250) && realEarInsertionGain.ContainsKey(250))
            {
                // This is a single threshold step: a loss of 70 dB or more adds 13 dB, and lower
                // losses leave the 250 Hz gain unchanged.
                if (audiogram[250] >= 70d)
                {
                    realEarInsertionGain[250] += 13d;
                }
            }

            // Apply 500Hz offset
            if (airConductionFrequencies.Contains(500) && realEarInsertionGain.ContainsKey(500))
            {
                // A loss of 75 dB or more adds 10 dB, and lower losses leave the 500 Hz gain
                // unchanged.
                if (audiogram[500] >= 75d)
                {
                    realEarInsertionGain[500] += 10d;
                }
            }

            // Each offset step touches only its own frequencies, so the order of these calls does
            // not change the result.
            Apply1KHzOffset(airConductionFrequencies, realEarInsertionGain, audiogram);
            Apply1500Hzand2KHzOffsets(airConductionFrequencies, realEarInsertionGain, audiogram);

            // Apply 3KHz to 8KHz offsets
            foreach (var frequency in new[] { 3000, 4000, 6000, 8000 }.Where(frequency => realEarInsertionGain.ContainsKey(frequency)))
            {
                // This flat boost does not depend on the audiogram and is applied only where NAL-R
                // produced a gain.
                realEarInsertionGain[frequency] += 10d;
            }

            var reigSpectrum = new Spectrum(realEarInsertionGain.Values, new SpectrumDefinition(realEarInsertionGain.Keys));

            // Every requested input level receives the same gain spectrum, because the adjustments
            // do not vary with level.
            return inputLevels.ToDictionary(inputLevel => inputLevel, inputLevel => new Spectrum(reigSpectrum.ValuesList, reigSpectrum.Definition));
        }

        /// <summary>
        /// Apply EpiSound offsets for 1500 and 2000Hz, based on air conduction thresholds.
        /// </summary>
        /// <param name="airConductionFrequencies">The air conduction frequencies.</param>
        /// <param name="realEarInsertionGain">Real Ear Insertion Gain spectrum.</param>
        /// <param name="airConductionThresholds">The air conduction thresholds.</param>
        private static void Apply1500Hzand2KHzOffsets(List<int> airConductionFrequencies, Dictionary<int, double> realEarInsertionGain, Spectrum airConductionThresholds)
        {
            foreach (var frequency in new[] { 1500, 2000 }.Where(frequency =>
                airConductionFrequencies.Contains(frequency) &&
                realEarInsertionGain.ContainsKey(frequency)))
            {
                var level = airConductionThresholds[frequency];
                // For 1500 and 2000 Hz, mild losses reduce the gain and severe losses raise it.
                // For example, a threshold of 50 gives -6 and a threshold of 75 gives +5.
                // Thresholds above 65 and up to 70 fall through with no offset.
                if (level <= 45)
                {
                    realEarInsertionGain[frequency] -= 8;
                }
                else if (level > 45 && level <= 55)
                {
                    realEarInsertionGain[frequency] -= 6;
                }
                else if (level > 55 && level <= 65)
                {
                    realEarInsertionGain[frequency] -= 5;
                }
                else if (level > 70 && level <= 80)
                {
                    realEarInsertionGain[frequency] += 5;
                }
                else if (level > 80)
                {
                    realEarInsertionGain[frequency] += 10;
                }
            }
        }

        /// <summary>
        /// Apply EpiSound offsets for 1KHz, based on air conduction thresholds.
        /// </summary>
        /// <param name="airConductionFrequencies">The air conduction frequencies.</param>
        /// <param name="realEarInsertionGain">Real Ear Insertion Gain spectrum.</param>
        /// <param name="airConductionThresholds">The air conduction thresholds.</param>
        private static void Apply1KHzOffset(List<int> airConductionFrequencies, Dictionary<int, double> realEarInsertionGain, Spectrum airConductionThresholds)
        {
            // Both the audiogram and NAL-R must have 1000 Hz, or no offset is applied.
            if (airConductionFrequencies.Contains(1000) && realEarInsertionGain.ContainsKey(1000))
            {
                var level = airConductionThresholds[1000];
                // Offsets run from -12 for mild losses up to +10 above 80 dB. For example, a
                // threshold of 60 gives -7.
                if (level <= 45)
                {
                    realEarInsertionGain[1000] -= 12;
                }
                else if (level > 45 && level <= 55)
                {
                    realEarInsertionGain[1000] -= 10;
                }
                else if (level > 55 && level <= 65)
                {
                    realEarInsertionGain[1000] -= 7;
                }
                else if (level > 65 && level <= 70)
                {
                    realEarInsertionGain[1000] -= 5;
                }
                else if (level > 70 && level <= 80)
                {
                    realEarInsertionGain[1000] += 5;
                }
                else if (level > 80)
                {
                    realEarInsertionGain[1000] += 10;
                }
            }
        }
    }
}
