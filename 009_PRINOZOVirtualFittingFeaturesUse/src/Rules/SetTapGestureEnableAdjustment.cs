namespace PRINOZO.VirtualFitting.Features.UserControls.Implementation.Rules
{
    using Framework.Adjustments;
    using Framework.Serialization;
    using PRINOZO.Common.Extensions.System;

    /// <summary>
    /// Rule to update the tap adjustment Enable property.
    /// </summary>
    public class SetTapGestureEnableAdjustment : IAdjustmentPositionDependencyRule<UserControlFunction, bool>
    {
        private readonly IDeserializationNotifier _deserializationNotifier;

        /// <summary>
        /// Instanziates a new instance of rule
        /// </summary>
        /// <param name="deserializationNotifier">The deserialization notifier.</param>
        public SetTapGestureEnableAdjustment(IDeserializationNotifier deserializationNotifier)
        {
            _deserializationNotifier = deserializationNotifier.ThrowIfNull(nameof(deserializationNotifier));
        }

        /// <summary>
        /// Applies the rule.
        /// </summary>
        /// <param name="changingAdjustment">The adjustment.</param>
        /// <param name="positionChangeInfo">The position change info.</param>
        /// <param name="affectedAdjustment">The adjustment.</param>
        public void Apply(IReadOnlyAdjustment<UserControlFunction> changingAdjustment,
            PositionChangedEventArgs<UserControlFunction> positionChangeInfo, IAdjustment<bool> affectedAdjustment)
        {
            // While loading or announcing a completed load, the stored enable state is kept as is
            // and not derived from the function.
            if (_deserializationNotifier.IsDeserializing || _deserializationNotifier.IsNotifyingDeserializationCompleted)
            {
                return;
            }

            // The tap is enabled for every function other than Disabled, including functions that
            // have no parameter column.
            affectedAdjustment.Position = positionChangeInfo.NewPosition != UserControlFunction.Disabled;
        }
    }
}
