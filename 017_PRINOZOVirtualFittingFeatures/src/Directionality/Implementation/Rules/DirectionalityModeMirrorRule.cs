/*
 * Copies a directionality mode set on one side onto the other side's adjustment. Apply does
 * nothing while positions are being deserialized or when IsMirroringRequired says no. It also does
 * nothing when the other side already holds that mode, or when its position map lacks or disables
 * that mode. Otherwise it sets the position even if the adjustment is disabled.
 * IsMirroringRequired reads both sides' fitting configuration, a shared suppressor, both presets'
 * mode-changing flags and both sides' sync status, so its answer depends on both sides' state at
 * the moment of the call.
 */
using System;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.MirrorChangesSuppression;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;

namespace PRINOZO.VirtualFitting.Features.Directionality.Implementation.Rules
{
    public class DirectionalityModeMirrorRule : IAdjustmentPositionDependencyRule<DirectionalityMode, DirectionalityMode>
    {
        /// <summary>
        /// This side's preset and the other side's preset are the only dependencies the constructor
        /// requires; IsMirroringRequired reads IsDirectionalityModeChanging on both.
        /// </summary>
        private readonly IDirectionalityFeaturePresetInternalAccess _directionalityFeaturePreset;
        private readonly IDirectionalityFeaturePresetInternalAccess _otherSideDirectionalityFeaturePreset;

        /// <summary>
        /// These sync-status fields, the fitting-configuration fields and the suppressor may be
        /// null; every read goes through ?. and compares with true, so null counts as false.
        /// </summary>
        private readonly IHasEnvironmentBinauralSyncStatus _hasEnvironmentBinauralSyncStatus;
        private readonly IHasEnvironmentBinauralSyncStatus _otherSideHasEnvironmentBinauralSyncStatus;

        private readonly IFittingConfigurationFeature _fittingConfigurationFeature;
        private readonly IFittingConfigurationFeature _otherSideFittingConfigurationFeature;

        private readonly IMirrorChangesSuppressor _mirrorChangesSuppressor;

        public DirectionalityModeMirrorRule(
            IDirectionalityFeaturePresetInternalAccess directionalityFeaturePreset,
            IDirectionalityFeaturePresetInternalAccess otherSideDirectionalityFeaturePreset,
            IHasEnvironmentBinauralSyncStatus hasEnvironmentBinauralSyncStatus,
            IHasEnvironmentBinauralSyncStatus otherSideHasEnvironmentBinauralSyncStatus,
            IFittingConfigurationFeature fittingConfigurationFeature,
            IFittingConfigurationFeature otherSideFittingConfigurationFeature,
            IMirrorChangesSuppressor mirrorChangesSuppressor)
        {
            // Only the two presets are null-checked; the other five arguments are stored as given.
            _directionalityFeaturePreset = directionalityFeaturePreset.ThrowIfNull(nameof(directionalityFeaturePreset));
            _otherSideDirectionalityFeaturePreset = otherSideDirectionalityFeaturePreset.ThrowIfNull(nameof(otherSideDirectionalityFeaturePreset));

            _hasEnvironmentBinauralSyncStatus = hasEnvironmentBinauralSyncStatus;
            _otherSideHasEnvironmentBinauralSyncStatus = otherSideHasEnvironmentBinauralSyncStatus;

            _fittingConfigurationFeature = fittingConfigurationFeature;
            _otherSideFittingConfigurationFeature = otherSideFittingConfigurationFeature;

            _mirrorChangesSuppressor = mirrorChangesSuppressor;
        }

        public void Apply(IReadOnlyAdjustment<DirectionalityMode> changingAdjustment, PositionChangedEventArgs<DirectionalityMode> positionChangeInfo, IAdjustment<DirectionalityMode> affectedAdjustment)
        {
            changingAdjustment.ThrowIfNull(nameof(changingAdjustment));
            affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));

            // Positions restored by deserialization are not mirrored, so loading one side does not
            // push its stored mode onto the other.
            if (positionChangeInfo.IsDeserializing || !IsMirroringRequired(affectedAdjustment))
            {
                return;
            }

            var changedAdjustmentPosition = changingAdjustment.Position;
            var mirroredAdjustmentPosition = affectedAdjustment.Position;

            // Avoid unnecessary mirroring
            if (mirroredAdjustmentPosition != null && mirroredAdjustmentPosition.Equals(changedAdjustmentPosition) || !affectedAdjustment.PositionMap.ContainsPosition(changedAdjustmentPosition) || !affectedAdjustment.PositionMap[changedAdjustmentPosition].Enabled)
            {
                return;
            }

            // Only the map entry's Enabled flag was checked; the adjustment itself may still be
            // disabled, hence the even-if-disabled setter.
            affectedAdjustment.SetPositionEvenIfDisabled(changedAdjustmentPosition);
        }

        /// <summary>
        /// Test mode on either side or active suppression gives false. While either preset reports
        /// a mode change, it gives true only if either side forces skipping synchronization; with
        /// no mode change in progress it gives true.
        /// </summary>
        private bool IsMirroringRequired(IReadOnlyAdjustment<DirectionalityMode> directionalityModeAdjustment)
        {
            if (_fittingConfigurationFeature?.IsInTestMode() == true || _otherSideFittingConfigurationFeature?.IsInTestMode() == true || _mirrorChangesSuppressor?.AreMirrorChangesSuppressed == true)
            {
                return false;
            }

            if (_directionalityFeaturePreset.IsDirectionalityModeChanging || _otherSideDirectionalityFeaturePreset.IsDirectionalityModeChanging)
            {
                return _otherSideHasEnvironmentBinauralSyncStatus?.ForceSkipSynchronization == true || _hasEnvironmentBinauralSyncStatus?.ForceSkipSynchronization == true;
            }
            else
            {
                return true;
            }
        }
    }
}
