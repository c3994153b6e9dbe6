using System;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.MirrorChangesSuppression;

namespace PRINOZO.VirtualFitting.Features.UserControls.Implementation.Rules
{
    /// <summary>
    /// Binaural gestures should be synchronous. This class keeps the given adjustment and it's binaural pair position synchronized.
    /// 
    /// If the new position of a change is to be synchronized : set the affected adjustment to the same value.
    /// Else if the old position was synchronized and the affected adjustment still holds it : set the affected adjustment to Disabled.
    /// </summary>
    public class BinauralGestureSyncRule : IAdjustmentPositionDependencyRule<UserControlFunction, UserControlFunction>
    {
        private readonly IMirrorChangesSuppressor _mirrorChangesSuppressor;
        private readonly FirmwarePlatform _firmwarePlatform;
        private readonly bool _isE2ePair;

        /// <summary>
        /// Creates a BinauralGestureSyncRule.
        /// </summary>
        /// <param name="mirrorChangesSuppressor">The object responsible for suppressing mirror changes and thus creating the binaural gesture UI side effect</param>
        /// <param name="isE2ePair">Boolean whether the feature of feature applied for is part of a pair with E2E enabled</param>
        /// <param name="firmwarePlatform">platform of current aid version</param>
        public BinauralGestureSyncRule(IMirrorChangesSuppressor mirrorChangesSuppressor, bool isE2ePair, FirmwarePlatform firmwarePlatform)
        {
            _mirrorChangesSuppressor = mirrorChangesSuppressor;
            _isE2ePair               = isE2ePair;
            _firmwarePlatform        = firmwarePlatform;
        }

        /// <inheritdoc />
        public void Apply(IReadOnlyAdjustment<UserControlFunction> changingAdjustment,
            PositionChangedEventArgs<UserControlFunction> positionChangeInfo,
            IAdjustment<UserControlFunction> affectedAdjustment)
        {
            // A null suppressor counts as "not suppressed", so the rule still syncs when no
            // suppressor is given.
            if (_mirrorChangesSuppressor?.AreMirrorChangesSuppressed ?? false)
            {
                // If mirror changes are suppressed, we don't want to affect any other parameters
                return;
            }

            // The new position is checked first: moving onto a synced function always copies it,
            // even if the old one was synced too.
            if (ShouldSynchronize(positionChangeInfo.NewPosition))
            {
                affectedAdjustment.Position = positionChangeInfo.NewPosition;
            }
            else if (ShouldSynchronize(positionChangeInfo.OldPosition) && affectedAdjustment.Position == positionChangeInfo.OldPosition)
            {
                affectedAdjustment.Position = UserControlFunction.Disabled;
            }
        }

        /// <summary>
        /// Returns whether the given user control function is supposed to be synchronized between the gesture pair.
        /// </summary>
        /// <param name="userControlFunction">The user control function to be tested</param>
        public bool ShouldSynchronize(UserControlFunction userControlFunction)
        {
            // Without E2E, adaptive tuning assistant and power off are mirrored, because no
            // ear-to-ear link carries them.
            if (!_isE2ePair)
            {
                if (userControlFunction.IsAdaptiveTuningAssistant() || userControlFunction.IsPowerOff()) return true;
            }

            // With E2E only power off is added; adaptive tuning assistant stays per side.
            if (_isE2ePair && userControlFunction.IsPowerOff()) return true;

            // Binaural composite directions and manual emergency alert are synced whatever the E2E
            // state.
            return userControlFunction.IsBinauralCompositeDirection() || userControlFunction.IsManualEmergencyAlert();
        }
    }
}
