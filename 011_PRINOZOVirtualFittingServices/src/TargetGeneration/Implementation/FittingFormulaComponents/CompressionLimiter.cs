/*
 * Pulls the soft and loud targets toward the moderate target so that, per frequency index, soft
 * output stays between moderate and moderate + 10 and loud output between moderate − 10 and
 * moderate. The bounded spectra are recorded in the optional calculation map and returned with the
 * moderate target unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.FittingFormulaComponents
{
  public class CompressionLimiter : ICompressionLimiter
  {
    private readonly ICategorizedLogger _categorizedLogger;

    public CompressionLimiter(Logger logger)
    {
      _categorizedLogger = logger.ThrowIfNull(nameof(logger)).BindCategory(this);
    }

    public IReadOnlyDictionary<int, FittingSpectrum> CreateCompressionLimitedTarget(
      IReadOnlyDictionary<int, FittingSpectrum> input, IDictionary<InputLevelCategory, ISpectrumCalculation> targetCalculations)
    {
      // Enumerable.First throws if no entry falls in a category, so input needs at least one soft,
      // one moderate and one loud level; if there are more, the first match in enumeration order
      // is used.
      var quietTarget = input.First(kvp => FittingSpectrum.GetInputLevelCategory(kvp.Key) == InputLevelCategory.Soft).Value;
      var moderateTarget = input.First(kvp => FittingSpectrum.GetInputLevelCategory(kvp.Key) == InputLevelCategory.Moderate).Value;
      var loudTarget = input.First(kvp => FittingSpectrum.GetInputLevelCategory(kvp.Key) == InputLevelCategory.Loud).Value;

      var soft65Definition = quietTarget.GetOutputSpectrum().Definition;
      var soft65OutputLevels = quietTarget.GetOutputSpectrum().Levels;
      var moderateTargetLevels = moderateTarget.GetOutputSpectrum().Levels;
      var soft55OutputLevels = loudTarget.GetOutputSpectrum().Levels;

      // Bounds are taken by index, so all three outputs must list values in the same frequency
      // order. For example, a moderate value of 20 bounds the soft value at that index to 20..30.
      var soft65 = new Spectrum(soft65OutputLevels.Select((l, i) => l.LimitByBound(moderateTargetLevels[i], moderateTargetLevels[i] + 10)), soft65Definition);
      // The loud value at that index gets bounds 10..20 for the same moderate 20; it reuses the
      // soft definition under the same index assumption.
      var soft55 = new Spectrum(soft55OutputLevels.Select((l, i) => l.LimitByBound(moderateTargetLevels[i] - 10, moderateTargetLevels[i])), soft65Definition);

      // With no calculation map, nothing is recorded; the moderate entry is never written.
      if (targetCalculations != null)
      {
        const string calculationName = "Compression limited";
        targetCalculations[InputLevelCategory.Soft].SetResult(soft65, calculationName);
        targetCalculations[InputLevelCategory.Loud].SetResult(soft55, calculationName);
      }

      _categorizedLogger.Debug("Compression limited " + quietTarget.InputLevel, soft65);
      _categorizedLogger.Debug("Compression limited " + loudTarget.InputLevel, soft55);

      // Three entries keyed by each target's InputLevel; only soft and loud get new spectra.
      return new Dictionary<int, FittingSpectrum>
      {
        { quietTarget.InputLevel, new FittingSpectrum(quietTarget, soft65) },
        { moderateTarget.InputLevel, moderateTarget },
        { loudTarget.InputLevel, new FittingSpectrum(loudTarget, soft55) }
      };
    }
  }
}
