using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Services.RealEarModeling.AcousticViewConversion;

namespace PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.FittingFormulaComponents
{
    /// <summary>
    /// Raises a real-ear SPL target wherever its insertion gain would be negative, so that no
    /// frequency is aided below the unaided ear. The insertion gain is taken from the acoustic
    /// view conversion, which holds the patient's ear data.
    /// </summary>
    public class RealEarSplTargetInsertionGainNonNegativeCorrector : IRealEarSplInsertionGainNonNegativeCorrector
    {
        /// <summary>
        /// Set by the component framework rather than the constructor; null until then.
        /// </summary>
        [NeedsDependency]
        private readonly IAcousticViewConversionService _acousticViewConversionService = null;

        private readonly ICategorizedLogger _categorizedLogger;

        public RealEarSplTargetInsertionGainNonNegativeCorrector(Logger logger)
        {
            _categorizedLogger = logger.ThrowIfNull(nameof(logger)).BindCategory(this);
        }

        /// <summary>
        /// An empty input is returned as it is. Otherwise each level is raised by the amount its
        /// insertion gain falls below zero, e.g. insertion gains -3, 0 and 12 raise the target by
        /// 3, 0 and 0 dB.
        /// </summary>
        public IReadOnlyDictionary<int, FittingSpectrum> CreateInsertionGainNonNegativeTarget(IReadOnlyDictionary<int, FittingSpectrum> input, IPatientData patientData, FittingFormulaName fittingFormulaName)
        {
            input.ThrowIfNull(nameof(input));

            if (!input.Any())
            {
                return input;
            }

            var nonNegativeGainTargets = new Dictionary<int, FittingSpectrum>();

            foreach (var stablePair in input)
            {
                var realEarTarget = stablePair.Value.GetOutputSpectrum(stablePair.Value.Bandwidth);
                var insertionGainSpectrum = _acousticViewConversionService.ConvertToRealEarInsertionGain(stablePair.Value, fittingFormulaName);
                var insertionGain = insertionGainSpectrum.GetOutputSpectrum(insertionGainSpectrum.Bandwidth).AdaptWithInterpolation(realEarTarget.Definition);
                var correctedTarget = new Spectrum(realEarTarget.Levels.Select((level, i) => level - Math.Min(0, insertionGain.Levels[i])), realEarTarget.Definition);

                _categorizedLogger.Debug("Real ear SPL insertion gain non negative applied " + stablePair.Key, correctedTarget);

                nonNegativeGainTargets.Add(stablePair.Key, new FittingSpectrum(stablePair.Value, correctedTarget));
            }

            return nonNegativeGainTargets;
        }
    }
}
