/*
 * Sets the remote control type to Advanced and disables it whenever the bool adjustment handled as
 * the remote control accessory is off, and enables the type again when that adjustment is on.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.Accessories.Implementation.Rules
{
    public class RemoteControlTypeDependsOnRemoteControlEnabledRule : IAdjustmentPositionDependencyRule<bool, RemoteControlType>
    {
        public void Apply(IReadOnlyAdjustment<bool> changingAdjustment, PositionChangedEventArgs<bool> positionChangeInfo, IAdjustment<RemoteControlType> affectedAdjustment)
        {
            changingAdjustment.ThrowIfNull(nameof(changingAdjustment));
            affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));

            var remoteControl = changingAdjustment;
            var remoteControlType = affectedAdjustment;

            var remoteControlAccessoryEnabled = remoteControl.Position;

            // The type is reset before it is disabled. When the accessory is on, the type keeps
            // its current position.
            if (!remoteControlAccessoryEnabled)
                remoteControlType.Position = RemoteControlType.Advanced;

            remoteControlType.Enabled = remoteControlAccessoryEnabled;
        }
    }
}
