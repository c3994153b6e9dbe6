using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;

namespace PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.NativeTargets
{
    /// <summary>
    ///     Creates the estat native target and inerpolates missing/estrapolated values
    /// </summary>
    public class EstatNativeTarget : IEstatNativeTarget
    {
        private readonly ICategorizedLogger _categorizedLogger;
        private readonly SpectrumDefinition _spectrumDefinition;

        public EstatNativeTarget(SpectrumDefinition nativeEstatNativeTargetDefinition, Logger logger)
        {
            logger.ThrowIfNull(nameof(logger));
            nativeEstatNativeTargetDefinition.ThrowIfNull(nameof(nativeEstatNativeTargetDefinition));
            _spectrumDefinition = nativeEstatNativeTargetDefinition;
            _categorizedLogger = logger.BindCategory(this);
        }

        /// <summary>
        ///     Adapt the estat native target with/without interpolation
        /// </summary>
        /// <param name="inputLevels">List of all input levels(0 to 105db SPL)</param>
        /// <param name="nl1NativeTarget">The native target with nl1 target frequency considered</param>
        /// <param name="nalrNativeTarget">The nativrt target with nalr target frequency considered</param>
        /// <returns>Native target with all input levels takens differently</returns>
        public IReadOnlyDictionary<int, Spectrum> GenerateTarget(
            IReadOnlyList<int> inputLevels,
            IReadOnlyDictionary<int, Spectrum> nl1NativeTarget,
            IReadOnlyDictionary<int, Spectrum> nalrNativeTarget)
        {
            var result = new Dictionary<int, Spectrum>();
            foreach (var input in inputLevels)
            {
                // Every level in inputLevels must be a key in both targets, or the indexer throws
                // KeyNotFoundException; both results therefore have exactly one entry per input
                // level.
                var nl1AdaptedSpectrum = nl1NativeTarget[input].AdaptWithInterpolation(_spectrumDefinition,
                    InterpolationAlgorithm.Linear);

                // NAL-R is resampled onto the grid NL1 was adapted to, so both value lists have
                // the same length and frequencies and can be paired index by index.
                var nalrAdaptedSpectrum = nalrNativeTarget[input].AdaptWithInterpolation(
                    nl1AdaptedSpectrum.Definition,
                    InterpolationAlgorithm.Linear);

                var nl1AdaptedSpectrumValues = nl1AdaptedSpectrum.ValuesList.ToList();
                var nalrAdaptedSpectrumValues = nalrAdaptedSpectrum.ValuesList;
                // Plain average of the two formulas per frequency, e.g. NL1 20 dB and NAL-R 14 dB
                // give 17 dB.
                var interpolateValues = nl1AdaptedSpectrumValues.Select((v, i) => (v + nalrAdaptedSpectrumValues[i]) / 2).ToArray();
                var MergeNl1AndNalrInterpolatedValues = new Spectrum(
                    interpolateValues,
                    nl1AdaptedSpectrum.Definition);

                _categorizedLogger.Debug($"eStat native target: {input}", MergeNl1AndNalrInterpolatedValues);

                // Dictionary.Add throws on a repeated input level, so inputLevels must not hold
                // duplicates.
                result.Add(input, MergeNl1AndNalrInterpolatedValues);
            }

            return result;
        }
    }
}
