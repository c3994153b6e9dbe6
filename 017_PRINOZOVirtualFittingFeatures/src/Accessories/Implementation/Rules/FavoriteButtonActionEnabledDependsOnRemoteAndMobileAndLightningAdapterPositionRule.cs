/*
 * Recomputes whether the favorite button action is available from four adjustments held by the
 * rule; the changing adjustment is only null-checked. The button is enabled when the remote
 * control accessory is on with an Advanced type, or when either the mobile or the lightning
 * adapter adjustment is on. Disabling clears the action to None. Enabling resets it to the default
 * action outside deserialization.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.Accessories.Implementation.Rules
{
    public class FavoriteButtonActionEnabledDependsOnRemoteAndMobileAndLightningAdapterPositionRule : IAdjustmentPositionDependencyRule<bool, FavoriteButtonAction>
    {
        private readonly IReadOnlyAdjustment<bool> _remoteControlAccessoryAdjustment;
        private readonly IReadOnlyAdjustment<bool> _mobileAccessoryAdjustment;
        private readonly IReadOnlyAdjustment<bool> _lightningAdapterAccessoryAdjustment;
        private readonly IReadOnlyAdjustment<RemoteControlType> _remoteControlType;
        private readonly FavoriteButtonAction _defaultAction;

        public FavoriteButtonActionEnabledDependsOnRemoteAndMobileAndLightningAdapterPositionRule(IReadOnlyAdjustment<bool> remoteControlAccessoryAdjustment, IReadOnlyAdjustment<bool> mobileAccessoryAdjustment, IReadOnlyAdjustment<bool> lightningAdapterAccessoryAdjustment, IReadOnlyAdjustment<RemoteControlType> remoteControlType, FavoriteButtonAction defaultAction)
        {
            _remoteControlAccessoryAdjustment = remoteControlAccessoryAdjustment.ThrowIfNull(nameof(remoteControlAccessoryAdjustment));
            // The mobile and lightning adapter adjustments may be null; Apply then treats them as
            // off.
            _mobileAccessoryAdjustment = mobileAccessoryAdjustment;
            _lightningAdapterAccessoryAdjustment = lightningAdapterAccessoryAdjustment;
            _remoteControlType = remoteControlType.ThrowIfNull(nameof(remoteControlType));
            _defaultAction = defaultAction.ThrowIfNull(nameof(defaultAction));
        }

        public void Apply(IReadOnlyAdjustment<bool> changingAdjustment, PositionChangedEventArgs<bool> positionChangeInfo, IAdjustment<FavoriteButtonAction> affectedAdjustment)
        {
            affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));
            changingAdjustment.ThrowIfNull(nameof(changingAdjustment));
            positionChangeInfo.ThrowIfNull(nameof(positionChangeInfo));

            var remoteControl = affectedAdjustment;
            var remoteControlAccessoryEnabled = _remoteControlAccessoryAdjustment.Position;
            var mobileAccessoryEnabled = _mobileAccessoryAdjustment?.Position ?? false;
            var lightningAdapterAccessoryEnabled = _lightningAdapterAccessoryAdjustment?.Position ?? false; 
            var remoteControlTypeAssaultMode = _remoteControlType.Position == RemoteControlType.Advanced;
            // Example: remote on with a non-Advanced type, mobile off and adapter on gives true
            // through the adapter alone.
            var enabled = (remoteControlAccessoryEnabled && remoteControlTypeAssaultMode) || mobileAccessoryEnabled || lightningAdapterAccessoryEnabled;

            // Unlike the remote control type rule, this clearing also runs during deserialization.
            if (!enabled && remoteControl.Enabled)
                remoteControl.Position = FavoriteButtonAction.None;

            remoteControl.Enabled = enabled;

            // Outside deserialization, every enabling call overwrites the current action with the
            // default.
            if (enabled && !positionChangeInfo.IsDeserializing)
                remoteControl.Position = _defaultAction;
        }
    }
}
