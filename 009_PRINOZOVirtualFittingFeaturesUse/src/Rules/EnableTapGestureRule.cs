using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.Serialization;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.VirtualFitting.Features.UserControls.Implementation.Rules
{
    /// <summary>
    /// If the underlying IsTapPositionEnabled adjustment is set to false then the "Tap" gesture will not be taken into account when applied on a device.
    ///  In such case it is hidden on UI as a user cannot configure it.
    /// </summary>
    public class EnableTapGestureRule 
        : IAdjustmentPositionDependencyRule<bool, UserControlFunction>
    {
        private readonly IDeserializationNotifier _deserializationNotifier;

        /// <summary>
        /// Creates an <see cref="EnableTapGestureRule"/>.
        /// </summary>
        /// <param name="deserializationNotifier">Used to skip execution if it currently is deserializing</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="deserializationNotifier"/> is <c>null</c></exception>
        public EnableTapGestureRule(IDeserializationNotifier deserializationNotifier)
        {
            _deserializationNotifier = deserializationNotifier.ThrowIfNull("deserializationNotifier");
        }

        /// <inheritdoc />
        public void Apply(IReadOnlyAdjustment<bool> changingAdjustment, PositionChangedEventArgs<bool> positionChangeInfo, IAdjustment<UserControlFunction> affectedAdjustment)
        {
            // Skipped during deserialization and its completion notice so loaded enable states
            // stay as stored.
            if (_deserializationNotifier.IsDeserializing || _deserializationNotifier.IsNotifyingDeserializationCompleted || affectedAdjustment.Position == UserControlFunction.Disabled)
            {
                return;
            }

            // The gesture is hidden, not reset: its position stays and reappears when tap is
            // enabled again.
            affectedAdjustment.Enabled = changingAdjustment.Position;
        }
    }
}
