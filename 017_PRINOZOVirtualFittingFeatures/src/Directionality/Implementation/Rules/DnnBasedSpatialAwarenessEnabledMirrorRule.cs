/*
 * Mirrors the DNN-based spatial awareness adjustment from one side to the other. Apply does
 * nothing in test mode on either side or while mirror changes are suppressed. Otherwise it copies
 * the Enabled state in one direction only, enabling and never disabling. It then hands the
 * position copy to the shared MirrorPositionRule<bool> instance.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.MirrorChangesSuppression;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;

namespace PRINOZO.VirtualFitting.Features.Directionality.Implementation.Rules
{
    public class DnnBasedSpatialAwarenessEnabledMirrorRule : IAdjustmentPositionDependencyRule<bool, bool>
    {
        private readonly IFittingConfigurationFeature _fittingConfigurationFeature;
        private readonly IFittingConfigurationFeature _otherSideFittingConfigurationFeature;

        private readonly IMirrorChangesSuppressor _mirrorChangesSuppressor;

        public DnnBasedSpatialAwarenessEnabledMirrorRule(IFittingConfigurationFeature fittingConfigurationFeature, IFittingConfigurationFeature otherSideFittingConfigurationFeature, IMirrorChangesSuppressor mirrorChangesSuppressor)
        {
            // All three dependencies are optional; null reads as not in test mode and not
            // suppressed.
            _fittingConfigurationFeature = fittingConfigurationFeature;
            _otherSideFittingConfigurationFeature = otherSideFittingConfigurationFeature;
            _mirrorChangesSuppressor = mirrorChangesSuppressor;
        }

        public void Apply(IReadOnlyAdjustment<bool> changingAdjustment, PositionChangedEventArgs<bool> positionChangeInfo, IAdjustment<bool> affectedAdjustment)
        {
            changingAdjustment.ThrowIfNull(nameof(changingAdjustment));
            affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));

            if (_fittingConfigurationFeature?.IsInTestMode() == true || _otherSideFittingConfigurationFeature?.IsInTestMode() == true || _mirrorChangesSuppressor?.AreMirrorChangesSuppressed == true)
            {
                return;
            }

            // mirror enables
            if (changingAdjustment.Enabled && !affectedAdjustment.Enabled)
            {
                affectedAdjustment.Enabled = changingAdjustment.Enabled;
            }

            // The same changing adjustment, change info and affected adjustment are passed through
            // unchanged.
            MirrorPositionRule<bool>.Common.Apply(changingAdjustment, positionChangeInfo, affectedAdjustment);
        }
    }
}
