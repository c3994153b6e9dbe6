/*
 * Lowers every output value of each input-level target by one fixed binaural correction, keeping
 * each spectrum's frequencies and building each result from the original target.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.FittingFormulaComponents
{
  public class BinauralCorrectionApplier : IBinauralCorrectionApplier
  {
    private readonly ICategorizedLogger _categorizedLogger;

    public BinauralCorrectionApplier(Logger logger)
    {
      logger.ThrowIfNull(nameof(logger));
      _categorizedLogger = logger.BindCategory(this);
    }
    
    public IReadOnlyDictionary<int, FittingSpectrum> CreatesBinauralCorrectionAppliedTarget(IReadOnlyDictionary<int, FittingSpectrum> input, int binauralCorrection)
    {
      input.ThrowIfNull(nameof(input));
      binauralCorrection.ThrowIfNegative(nameof(binauralCorrection));

      // A zero correction returns the same dictionary instance, not a copy.
      if (binauralCorrection == 0)
      {
        return input;
      }

      var outputTarget = new Dictionary<int, FittingSpectrum>();

      foreach (var inputLevel in input.Keys)
      {
        var speechTarget = input[inputLevel];

        var originalSpeechTarget = speechTarget.GetOutputSpectrum();
        // The same amount is taken from every value, e.g. a correction of 3 turns 25 into 22 at
        // each frequency; reusing the original definition keeps values aligned with their
        // frequencies.
        var deductedGain = new Spectrum(
          originalSpeechTarget.ValuesList
          .Select(v => v - binauralCorrection)
          .ToList(),
          originalSpeechTarget.Definition);

        _categorizedLogger.Debug("Binaural correction applied " + inputLevel, deductedGain);
        // Each result stays keyed by its original input level.
        var fittingSpectrum = new FittingSpectrum(speechTarget, deductedGain);
        outputTarget.Add(inputLevel, fittingSpectrum);
      }

      return outputTarget;
    }
  }
}
