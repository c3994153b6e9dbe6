/*
 * Sets a boolean adjustment to true when either the expansion adjustment or the speech-in-noise
 * gain reduction level adjustment is non-zero. Both adjustments are captured at construction and
 * read fresh on each Apply, regardless of which one changed.
 */
using PRINOZO.Common.Extensions.System;

using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.AEC.Implementation.Rules
{
  public class PrivateIsMonauralNoiseReductionEnabledDependsOnExpansionAndSpeechInNoiseGainReductionRule : IAdjustmentPositionDependencyRule<int, bool>
  {
    #region Instance Data

    private readonly IReadOnlyAdjustment<int> _expansion;
    private readonly IReadOnlyAdjustment<int> _speechInNoiseGainReductionLevel;

    #endregion

    #region IPositionDependencyRule<int,bool> Members

    public PrivateIsMonauralNoiseReductionEnabledDependsOnExpansionAndSpeechInNoiseGainReductionRule(IReadOnlyAdjustment<int> expansion, IReadOnlyAdjustment<int> speechInNoiseGainReductionLevel)
    {
      this._expansion = expansion.ThrowIfNull(nameof(expansion));
      this._speechInNoiseGainReductionLevel = speechInNoiseGainReductionLevel.ThrowIfNull(nameof(speechInNoiseGainReductionLevel));
    }

    public void Apply(IReadOnlyAdjustment<int> changingAdjustment, PositionChangedEventArgs<int> positionChangeInfo, IAdjustment<bool> affectedAdjustment)
    {
      var adjustment = affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));

      // Example: expansion 0 with level 3 gives true; both at 0 give false.
      var isMonauralNoiseReductionEnabled = this._expansion.Position != 0 || this._speechInNoiseGainReductionLevel.Position != 0;
      
      
      // Written through the normal Position setter, unlike the rules here that use
      // SetPositionEvenIfDisabled.
      adjustment.Position = isMonauralNoiseReductionEnabled;
    }

    #endregion
  }
}
