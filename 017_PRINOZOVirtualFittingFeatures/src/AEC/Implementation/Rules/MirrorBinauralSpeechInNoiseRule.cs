/*
 * Mirrors a boolean adjustment's change onto its counterpart through the shared
 * MirrorPositionRule. Nothing is mirrored while either side's fitting configuration is in test
 * mode or while the mirror-changes suppressor reports suppression. Before mirroring, the rule may
 * switch the counterpart on, but it never switches it off.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.AEC.Implementation.Rules
{
  public class MirrorBinauralSpeechInNoiseRule : IAdjustmentPositionDependencyRule<bool, bool>
  {
    private IFittingConfigurationFeature _fittingConfigurationFeature;
    private IFittingConfigurationFeature _otherSideFittingConfigurationFeature;
    private Framework.MirrorChangesSuppression.IMirrorChangesSuppressor _mirrorChangesSuppressor;

    public MirrorBinauralSpeechInNoiseRule(Framework.MirrorChangesSuppression.IMirrorChangesSuppressor mirrorChangesSuppressor, IFittingConfigurationFeature fittingConfigurationFeature, IFittingConfigurationFeature otherSideFittingConfigurationFeature)
    {
      this._fittingConfigurationFeature = fittingConfigurationFeature;
      this._otherSideFittingConfigurationFeature = otherSideFittingConfigurationFeature;
      this._mirrorChangesSuppressor = mirrorChangesSuppressor;
    }

    public void Apply(IReadOnlyAdjustment<bool> changingAdjustment, PositionChangedEventArgs<bool> positionChangeInfo, IAdjustment<bool> affectedAdjustment)
    {
      // The other side's feature may be null, and then only this side's test mode counts; this
      // side's feature is used without a null check.
      if (this._fittingConfigurationFeature.IsInTestMode() || this._otherSideFittingConfigurationFeature?.IsInTestMode() == true)
        return;

      // A null suppressor means mirroring is never suppressed.
      if (_mirrorChangesSuppressor?.AreMirrorChangesSuppressed == true)
        return;
      
      // This only ever turns the target on. An enabled source with a disabled target enables the
      // target, and a disabled source leaves the target's enabled state as it is.
      if(changingAdjustment.Enabled && affectedAdjustment.Enabled == false)
        affectedAdjustment.Enabled = changingAdjustment.Enabled;

      Framework.Adjustments.MirrorPositionRule<bool>.Common.Apply(changingAdjustment, positionChangeInfo, affectedAdjustment);
    }
  }
}
