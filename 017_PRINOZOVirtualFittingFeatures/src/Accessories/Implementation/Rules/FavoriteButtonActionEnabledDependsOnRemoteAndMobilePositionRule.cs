/*
 * Uses the same enabling scheme as the lightning adapter variant, but reads only the remote
 * control, mobile and remote control type adjustments. The button is enabled when the remote
 * control accessory is on and its type is Advanced, or when mobile is on. The changing bool
 * adjustment is only checked for null and is not read.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.Accessories.Implementation.Rules
{
    public class FavoriteButtonActionEnabledDependsOnRemoteAndMobilePositionRule : IAdjustmentPositionDependencyRule<bool, FavoriteButtonAction>
    {
        private readonly IReadOnlyAdjustment<bool> _remoteControlAccessoryAdjustment;
        private readonly IReadOnlyAdjustment<bool> _mobileAccessoryAdjustment;
        private readonly IReadOnlyAdjustment<RemoteControlType> _remoteControlType;
        private readonly FavoriteButtonAction _defaultAction;

        public FavoriteButtonActionEnabledDependsOnRemoteAndMobilePositionRule(IReadOnlyAdjustment<bool> remoteControlAccessoryAdjustment, IReadOnlyAdjustment<bool> mobileAccessoryAdjustment, IReadOnlyAdjustment<RemoteControlType> remoteControlType, FavoriteButtonAction defaultAction)
        {
            _remoteControlAccessoryAdjustment = remoteControlAccessoryAdjustment.ThrowIfNull(nameof(remoteControlAccessoryAdjustment));
            // Optional: a null mobile adjustment counts as off.
            _mobileAccessoryAdjustment = mobileAccessoryAdjustment;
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
            var remoteControlTypeAssaultMode = _remoteControlType.Position == RemoteControlType.Advanced;
            // Example: remote off and mobile on gives true. Remote on with an Advanced type and no
            // mobile adjustment also gives true.
            var enabled = (remoteControlAccessoryEnabled && remoteControlTypeAssaultMode) || mobileAccessoryEnabled;

            // Clears the action to None whenever the button goes from enabled to disabled,
            // including while deserializing.
            if (!enabled && remoteControl.Enabled)
                remoteControl.Position = FavoriteButtonAction.None;

            remoteControl.Enabled = enabled;

            // While deserializing, the stored action is kept. Otherwise it is reset to the default
            // even if the button was already enabled.
            if (enabled && !positionChangeInfo.IsDeserializing)
                remoteControl.Position = _defaultAction;
        }
    }
}
