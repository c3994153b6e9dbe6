/*
 * Builds the parameter identifiers for one preset's knee frequency, warping ratio and splitting
 * filter gains, choosing between two naming schemes by the isPiccolo flag.
 */
namespace PRINOZO.VirtualFitting.Features.FrequencyTranslation.Implementation
{
  using PRINOZO.Common.ComponentFramework.Data;

  public class FrequencyTranslationParameterIdentifierProvider : IFrequencyTranslationParameterIdentifierProvider
  {
    private readonly bool   _isPiccolo;
    private readonly int    _presetIndex;
    /// <summary>
    /// Used only by the isPiccolo scheme: presetIndex 0 gives "Memory1" and presetIndex 2 gives
    /// "Memory3".
    /// </summary>
    private readonly string _context;

    /// <summary>Initializes a new instance of the <see cref="FrequencyTranslationParameterIdentifierProvider" /> class.</summary>
    /// <param name="isPiccolo"></param>
    /// <param name="presetIndex">The index of the preset.</param>
    public FrequencyTranslationParameterIdentifierProvider(bool isPiccolo, int presetIndex)
    {
      _isPiccolo   = isPiccolo;
      _presetIndex = presetIndex;
      _context     = "Memory" + (presetIndex + 1);
    }

    public ParameterIdentifier KneeFrequencyParameter
    {
      get
      {
        // Without isPiccolo the identifier pairs a fixed name with the zero-based preset index;
        // with it, the one-based memory context is paired with a longer name. Each read builds a
        // new identifier object.
        if (!_isPiccolo)
        {
          return new ParameterIdentifier("FTKneeFrequency", _presetIndex);
        }
        return new ParameterIdentifier(_context, "FrequencyTranslationKneeFrequency");
      }
    }

    public ParameterIdentifier WarpingRatioParameter
    {
      get
      {
        if (!_isPiccolo)
        {
          return new ParameterIdentifier("FTWarpingRatio", _presetIndex);
        }
        return new ParameterIdentifier(_context, "FrequencyTranslationWarpingRatio");
      }
    }

    public ParameterIdentifier SplittingFilterGainParameter
    {
      get
      {
        if (!_isPiccolo)
        {
          return new ParameterIdentifier("FTSplittingFilterGains", _presetIndex);
        }
        return new ParameterIdentifier(_context, "FrequencyTranslationSplittingFilterGain");
      }
    }
  }
}
