using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Serialization;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.FittingFormulaComponents
{
    /// <summary>
    /// Offsets a formula's target by a multiplier and a bias per input level and frequency: the gain of each
    /// target level (output less input) moves by multiplier * gain + bias. An input level with no multiplier
    /// or no bias row keeps its target.
    /// </summary>
    public abstract class MultiplierBiasOffsetApplier : IZenrovioFittingFormulaOffsetApplier
    {
        private readonly ICategorizedLogger _categorizedLogger;

        protected MultiplierBiasOffsetApplier(Logger logger, IDirectoryService directoryServiceOverride = null)
        {
            _categorizedLogger = logger.ThrowIfNull(nameof(logger)).BindCategory(this);
            DirectoryService = directoryServiceOverride ?? Common.Serialization.DirectoryService.Common;
        }

        protected IDirectoryService DirectoryService { get; }

        /// <summary>The multiplier spectra keyed by input level.</summary>
        internal abstract IDictionary<int, Spectrum> MultiplierDictionary { get; }

        /// <summary>The bias spectra (dB) keyed by input level.</summary>
        internal abstract IDictionary<int, Spectrum> BiasDictionary { get; }

        public IReadOnlyDictionary<int, FittingSpectrum> CreateOffsetAppliedTarget(IReadOnlyDictionary<int, FittingSpectrum> input, FittingFormulaName fittingFormulaName,
            int presetIndex, IDictionary<InputLevelCategory, ISpectrumCalculation> targetCalculations, EnvironmentName environmentOverride = null)
        {
            input.ThrowIfNull(nameof(input));

            var results = new Dictionary<int, FittingSpectrum>();
            foreach (var pair in input)
            {
                if (!MultiplierDictionary.TryGetValue(pair.Key, out var multiplier) || !BiasDictionary.TryGetValue(pair.Key, out var bias))
                {
                    results.Add(pair.Key, pair.Value);
                    continue;
                }

                var output = pair.Value.GetOutputSpectrum();
                var definition = output.Definition;
                var gain = output - pair.Value.InputSpectrum.AdaptWithInterpolation(definition);
                var multipliers = multiplier.AdaptWithInterpolation(definition).Levels;
                var offset = bias.AdaptWithInterpolation(definition) + new Spectrum(gain.Levels.Select((g, i) => g * multipliers[i]), definition);
                var data = output + offset;

                _categorizedLogger.Debug(fittingFormulaName + " offset applied " + pair.Key, data);
                var fittingSpectrum = new FittingSpectrum(pair.Value, data);
                targetCalculations?[fittingSpectrum.InputLevelCategory].SetResult(data, "Offset applied");
                results.Add(pair.Key, fittingSpectrum);
            }

            return results;
        }

        /// <summary>
        /// Reads an offset table from a comma separated file: one input level a line, its level first and then
        /// one value per frequency of <paramref name="spectrumDefinition"/>; lines that start with no number are skipped.
        /// </summary>
        protected IDictionary<int, Spectrum> CreateOffsetsDictionaryFromFile(string filePath, SpectrumDefinition spectrumDefinition)
        {
            var offsets = new Dictionary<int, Spectrum>();
            foreach (var line in DirectoryService.ReadAllLines(filePath))
            {
                var fields = line.Split(',').Select(f => f.Trim()).ToArray();
                if (!int.TryParse(fields[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out var inputLevel))
                {
                    continue;
                }

                var values = fields.Skip(1).Select(f => double.Parse(f, CultureInfo.InvariantCulture)).ToArray();
                if (values.Length != spectrumDefinition.Count)
                {
                    throw new FormatException(FormattableString.Invariant($"{filePath}: the row of input level {inputLevel} holds {values.Length} values, not {spectrumDefinition.Count}."));
                }

                offsets[inputLevel] = new Spectrum(values, spectrumDefinition);
            }

            return offsets;
        }
    }
}
