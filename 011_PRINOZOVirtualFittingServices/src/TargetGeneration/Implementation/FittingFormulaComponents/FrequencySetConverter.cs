using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.FittingFormulaComponents
{
    /// <summary>
    /// Resamples every target onto one output frequency set; frequencies outside a target's own
    /// range are filled by the given extrapolation method.
    /// </summary>
    public class FrequencySetConverter : IFrequencySetConverter
    {
        private readonly ICategorizedLogger _categorizedLogger;
        private readonly ExtrapolationMethod _extrapolationMethod;

        public FrequencySetConverter(SpectrumDefinition outputDefinition, Logger logger, ExtrapolationMethod extrapolationMethod = ExtrapolationMethod.HorizontalExtension)
        {
            OutputDefinition = outputDefinition.ThrowIfNull(nameof(outputDefinition));
            _categorizedLogger = logger.ThrowIfNull(nameof(logger)).BindCategory(this);
            _extrapolationMethod = extrapolationMethod;
        }

        public SpectrumDefinition OutputDefinition { get; }

        /// <summary>
        /// Each spectrum is copied with its output, read in its own bandwidth, interpolated onto
        /// <see cref="OutputDefinition"/>; the input level keys stay as they are.
        /// </summary>
        public IReadOnlyDictionary<int, FittingSpectrum> CreateFrequencySetConvertedTarget(IReadOnlyDictionary<int, FittingSpectrum> input, IDictionary<InputLevelCategory, ISpectrumCalculation> targetCalculations)
        {
            input.ThrowIfNull(nameof(input));

            var convertedTargets = new Dictionary<int, FittingSpectrum>();

            foreach (var stablePair in input)
            {
                var inputSpectrum = stablePair.Value;
                var convertedTarget = inputSpectrum.GetOutputSpectrum(inputSpectrum.Bandwidth)
                    .AdaptWithInterpolation(OutputDefinition, extrapolationMethod: _extrapolationMethod);

                _categorizedLogger.Debug("Frequency set converted " + stablePair.Key, convertedTarget);

                var fittingSpectrum = new FittingSpectrum(inputSpectrum, convertedTarget);

                if (targetCalculations != null)
                {
                    targetCalculations[fittingSpectrum.InputLevelCategory].SetResult(convertedTarget, "Frequency set converted");
                }

                convertedTargets.Add(stablePair.Key, fittingSpectrum);
            }

            return convertedTargets;
        }
    }
}
