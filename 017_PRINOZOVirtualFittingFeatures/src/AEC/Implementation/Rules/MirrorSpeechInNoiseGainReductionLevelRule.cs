/*
 * Copies an integer level from one adjustment onto its counterpart, but only while binaural
 * speech-in-noise gain reduction is switched on. Apply runs through a chain of early returns: test
 * mode on either side, suppressed mirroring, the binaural flag being false, a deserialization in
 * progress, or a target that is disabled or cannot take the value. Only when every check passes
 * does it set the target's position to the source's.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.AEC.Implementation.Rules
{
  public class MirrorSpeechInNoiseGainReductionLevelRule : IAdjustmentPositionDependencyRule<int, int>
  {
    #region Instance Data

    /// <summary>
    /// Read on each Apply, and its position gates all mirroring; the constructor rejects null.
    /// </summary>
    private readonly IReadOnlyAdjustment<bool> _isBinauralSpeechInNoiseGainReductionEnabledAdjustment;
    private readonly IFittingConfigurationFeature _fittingConfigurationFeature;
    private readonly IFittingConfigurationFeature _otherSideFittingConfigurationFeature;
    private readonly Framework.MirrorChangesSuppression.IMirrorChangesSuppressor _mirrorChangesSuppressor;

    #endregion


    #region Constructor

    public MirrorSpeechInNoiseGainReductionLevelRule(Framework.MirrorChangesSuppression.IMirrorChangesSuppressor mirrorChangesSuppressor, IReadOnlyAdjustment<bool> isBinauralSpeechInNoiseGainReductionEnabledAdjustment, IFittingConfigurationFeature fittingConfigurationFeature, IFittingConfigurationFeature otherSideFittingConfigurationFeature)
    {
      this._isBinauralSpeechInNoiseGainReductionEnabledAdjustment = isBinauralSpeechInNoiseGainReductionEnabledAdjustment.ThrowIfNull(nameof(isBinauralSpeechInNoiseGainReductionEnabledAdjustment));
      this._fittingConfigurationFeature = fittingConfigurationFeature;
      this._otherSideFittingConfigurationFeature = otherSideFittingConfigurationFeature;
      this._mirrorChangesSuppressor = mirrorChangesSuppressor;
    }
    #endregion


    #region IPositionDependencyRule<bool> Members

    public void Apply(IReadOnlyAdjustment<int> changingAdjustment, PositionChangedEventArgs<int> positionChangeInfo, IAdjustment<int> affectedAdjustment)
    {
      changingAdjustment.ThrowIfNull(nameof(changingAdjustment));
      affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));

      // A null other-side feature means only this side's test mode is checked.
      if (this._fittingConfigurationFeature.IsInTestMode() || this._otherSideFittingConfigurationFeature?.IsInTestMode() == true)
        return;

      // A null suppressor never suppresses.
      if (_mirrorChangesSuppressor?.AreMirrorChangesSuppressed == true)
        return;
      
      if (_isBinauralSpeechInNoiseGainReductionEnabledAdjustment.Position == false)
        return;

      // Positions restored during deserialization are not mirrored, so each side keeps the value
      // it loaded.
      if (positionChangeInfo.IsDeserializing == true)
        return;

      int changingAdjustmentPosition = changingAdjustment.Position;
      
      // Example: a source at 4 is mirrored only if the target is enabled, its position map
      // contains 4, and that entry is enabled. Otherwise the target keeps its current position.
      if (affectedAdjustment.Enabled == false 
          || !affectedAdjustment.PositionMap.ContainsPosition(changingAdjustmentPosition)
          || affectedAdjustment.PositionMap[changingAdjustmentPosition].Enabled == false)
        
        return;
      
      affectedAdjustment.Position = changingAdjustmentPosition;
    }

    #endregion
  }
}
