using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using JetBrains.Annotations;
using LevelUnit = PRINOZO.VirtualFitting.ComponentFramework.Data.LevelUnit;

namespace PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.FittingFormulaComponents
{
    /// <summary>
    /// Caps moderate and loud target curves so that no band exceeds the softer curves: moderate
    /// &lt;= soft, loud &lt;= min(soft, moderate).
    /// </summary>
    public class TargetOverlapCorrector : ITargetOverlapCorrector
    {
        private readonly ICategorizedLogger _categorizedLogger;

        public TargetOverlapCorrector([NotNull] Logger logger)
        {
            logger.ThrowIfNull(nameof(logger));
            _categorizedLogger = logger.BindCategory(this);
        }

        public IReadOnlyDictionary<int, FittingSpectrum> CreateOverlapCorrectedTarget(
            IReadOnlyDictionary<int, FittingSpectrum> input)
        {
            // Empty input is returned unchanged; otherwise soft, moderate and loud entries must
            // all exist, or First throws.
            if (!input.Any())
            {
                return input;
            }

            var softFittingSpectrum = input.First(entry =>
                FittingSpectrum.GetInputLevelCategory(entry.Key) == InputLevelCategory.Soft).Value;

            // If the meco curves are not in the intended unit - db Spl - then don't apply overlap correction
            if (softFittingSpectrum.LevelUnit != LevelUnit.DbSpl || softFittingSpectrum.CouplerMode != CouplerMode.EightCm3)
            {
                // Correction applies only to unconverted (8 cm3 coupler) dB SPL curves; converted views pass through untouched.
                return input;
            }

            var moderateFittingSpectrum = input.First(entry =>
                FittingSpectrum.GetInputLevelCategory(entry.Key) == InputLevelCategory.Moderate).Value;

            var loudFittingSpectrum = input.First(entry =>
                FittingSpectrum.GetInputLevelCategory(entry.Key) == InputLevelCategory.Loud).Value;

            var softOutputSpectrum = softFittingSpectrum.GetOutputSpectrum(Bandwidth.ThirdOctave);
            var moderateOutputSpectrum = moderateFittingSpectrum.GetOutputSpectrum(Bandwidth.ThirdOctave);
            var loudOutputSpectrum = loudFittingSpectrum.GetOutputSpectrum(Bandwidth.ThirdOctave);

            var softLevels = softOutputSpectrum.Levels;
            //Creating a mutable copy of the passed in result levels
            var moderateLevels = moderateOutputSpectrum.Levels.ToArray();
            // ToArray copies the levels so the caps do not change the input spectra.
            var loudLevels = loudOutputSpectrum.Levels.ToArray();

            //take levels starting with the softest
            //check level_next (pattern iteration 2 is 60 dB SPL) is not larger than level_prior (pattern iteration 1 is 50 dB SPL)
            for (var iteration = 0; iteration < input.Count - 1; iteration++)
            {
                //reorder levels, gather minima
                moderateLevels = softLevels.Select((x, i) => Math.Min(x, moderateLevels[i])).ToArray();
                // Loud is capped by soft and then by the already-capped moderate, so loud also
                // ends up at or below soft. Example per band: soft 60, moderate 65, loud 62 gives
                // moderate 60 and loud 60. A single pass already reaches this result; later
                // iterations change nothing.
                loudLevels = loudLevels.Select((x, i) => Math.Min(x, softLevels[i])).ToArray();
                loudLevels = loudLevels.Select((x, i) => Math.Min(x, moderateLevels[i])).ToArray();
            }

            // The soft curve is passed through as is and serves as the upper bound for the others.
            var results = new Dictionary<int, FittingSpectrum>
            {
                {softFittingSpectrum.InputLevel, softFittingSpectrum}
            };

            //Loading it into a mutable object to log the output
            var corrected1 = new Spectrum(moderateLevels, moderateOutputSpectrum.Definition);

            _categorizedLogger.Debug("Moderate overlap corrected", corrected1);

            var fittingSpectrumModerate = new FittingSpectrum(moderateFittingSpectrum,
                corrected1);

            // Add throws if moderate and soft share an input level.
            results.Add(fittingSpectrumModerate.InputLevel, fittingSpectrumModerate);

            //Loading it into a mutable object to log the output
            var corrected2 = new Spectrum(loudLevels, loudOutputSpectrum.Definition);

            var fittingSpectrumLoud = new FittingSpectrum(loudFittingSpectrum,
                corrected2);

            _categorizedLogger.Debug("Loud overlap corrected", corrected2);

            results.Add(fittingSpectrumLoud.InputLevel, fittingSpectrumLoud);
            return results;
        }
    }
}
