/*
 * Recomputes whether the favorite button action is available whenever the remote control type
 * changes, combining that type with two bool adjustments supplied at construction. The button is
 * enabled when the remote control accessory is on and the type is Advanced, or when the second
 * bool adjustment is on. Enabling resets the action to the default, and disabling clears it to
 * None. During deserialization both position writes are skipped, so stored values survive.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.Accessories.Implementation.Rules
{
    public class FavoriteButtonActionDependsOnRemoteControlTypeRule : IAdjustmentPositionDependencyRule<RemoteControlType, FavoriteButtonAction>
    {
        private readonly FavoriteButtonAction _defaultAction;
        private readonly IReadOnlyAdjustment<bool> _remoteControlEnabled;
        private readonly IReadOnlyAdjustment<bool> _surflinkMobileEnabled;

        public FavoriteButtonActionDependsOnRemoteControlTypeRule(IReadOnlyAdjustment<bool> remoteControlEnabled, IReadOnlyAdjustment<bool> surflinkMobileEnabled, FavoriteButtonAction defaultAction)
        {
            _remoteControlEnabled = remoteControlEnabled.ThrowIfNull(nameof(remoteControlEnabled));
            _defaultAction = defaultAction.ThrowIfNull(nameof(defaultAction));
            // Not null-checked: a missing second adjustment counts as false in Apply.
            _surflinkMobileEnabled = surflinkMobileEnabled;
        }

        public void Apply(IReadOnlyAdjustment<RemoteControlType> changingAdjustment, PositionChangedEventArgs<RemoteControlType> positionChangeInfo, IAdjustment<FavoriteButtonAction> affectedAdjustment)
        {
            affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));
            changingAdjustment.ThrowIfNull(nameof(changingAdjustment));
            positionChangeInfo.ThrowIfNull(nameof(positionChangeInfo));

            var remoteControl = affectedAdjustment;
            var remoteControlType = changingAdjustment;
            var remoteControlAccessoryEnabled = _remoteControlEnabled.Position;
            var remoteControlTypeAssaultMode = remoteControlType.Position == RemoteControlType.Advanced;
            var surflinkMobileEnabled = _surflinkMobileEnabled?.Position ?? false;
            var enabled = (remoteControlAccessoryEnabled && remoteControlTypeAssaultMode) || surflinkMobileEnabled;

            // Clears to None only when the button goes from enabled to disabled.
            if (!enabled && remoteControl.Enabled && !positionChangeInfo.IsDeserializing)
                remoteControl.Position = FavoriteButtonAction.None;

            remoteControl.Enabled = enabled;

            // Every enabling call outside deserialization overwrites the chosen action with the
            // default, even if the button was already enabled.
            if (enabled && !positionChangeInfo.IsDeserializing)
                remoteControl.Position = _defaultAction;
        }
    }
}
