/*
 * Chooses a NoiseReductionMode from three other adjustments, whatever adjustment triggered Apply,
 * which is why the changing type is generic. The mode is Off when both expansion and
 * speech-in-noise level are zero. Otherwise it is AutoSwitching when binaural gain reduction is on
 * and not overridden, and MonauralNoiseReduction when it is not. The public field
 * binauralSpeechInNoiseGainReductionEnabledRuleExists is set from outside and controls that
 * override.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.AEC.Implementation.Rules
{
  public class NoiseReductionModeDependsOnExpansionAndSpeechInNoiseGainReductionRule<T> : IAdjustmentPositionDependencyRule<T, NoiseReductionMode>
  {
    private readonly IReadOnlyAdjustment<int> _expansion;
    private readonly IReadOnlyAdjustment<int> _speechInNoiseGainReductionLevel;
    private readonly IReadOnlyAdjustment<bool> _isBinauralSpeechInNoiseGainReductionEnabled;


    public NoiseReductionModeDependsOnExpansionAndSpeechInNoiseGainReductionRule(IReadOnlyAdjustment<int> expansion, IReadOnlyAdjustment<int> speechInNoiseGainReductionLevel, IReadOnlyAdjustment<bool> isBinauralSpeechInNoiseGainReductionEnabled)
    {
      this._expansion = expansion.ThrowIfNull(nameof(expansion));
      // This is not null-checked; a null binaural adjustment is read as false in Apply.
      this._isBinauralSpeechInNoiseGainReductionEnabled = isBinauralSpeechInNoiseGainReductionEnabled;
      this._speechInNoiseGainReductionLevel = speechInNoiseGainReductionLevel.ThrowIfNull(nameof(speechInNoiseGainReductionLevel));
    }


    /// <summary>
    /// Only an explicit false has an effect: a zero speech-in-noise level then overrides the
    /// binaural flag. A null or true value leaves the flag as it is.
    /// </summary>
    public bool? binauralSpeechInNoiseGainReductionEnabledRuleExists;
    
    public void Apply(IReadOnlyAdjustment<T> changingAdjustment, PositionChangedEventArgs<T> positionChangeInfo, IAdjustment<NoiseReductionMode> affectedAdjustment)
    {
      var noiseReductionMode = affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));


      bool isExpansionEnabled = this._expansion.Position != 0;
      bool isSpeechInNoiseGainReductionLevelEnabled = this._speechInNoiseGainReductionLevel.Position != 0;

      bool isBinauralSpeechInNoiseGainReductionEnabled = this._isBinauralSpeechInNoiseGainReductionEnabled != null && this._isBinauralSpeechInNoiseGainReductionEnabled.Position;

      // Example: with expansion 2, level 0, binaural true and the field false, this is true. The
      // early return below is then skipped, and the mode becomes MonauralNoiseReduction.
      bool disableBinauralSpeechInNoiseGainReductionEnabled = this.binauralSpeechInNoiseGainReductionEnabledRuleExists == false && !isSpeechInNoiseGainReductionLevelEnabled;
  
      // With level 0, binaural on and no override, the mode is left untouched, even when expansion
      // is also 0.
      if (isSpeechInNoiseGainReductionLevelEnabled == false && isBinauralSpeechInNoiseGainReductionEnabled && !disableBinauralSpeechInNoiseGainReductionEnabled)
        return;

      if (isExpansionEnabled || isSpeechInNoiseGainReductionLevelEnabled)
      {
        if (isBinauralSpeechInNoiseGainReductionEnabled && !disableBinauralSpeechInNoiseGainReductionEnabled)
          noiseReductionMode.Position = NoiseReductionMode.AutoSwitching;
        
        else
          noiseReductionMode.Position = NoiseReductionMode.MonauralNoiseReduction;
      }
      else
      {
        noiseReductionMode.Position = NoiseReductionMode.Off;
      }
    }
  }
}
