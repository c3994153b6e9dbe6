/*
 * Maps an indicator event to its group by testing the event's category checks in turn, then
 * matching the emergency management events by string, and finally falling back to None when
 * nothing matches.
 */
namespace PRINOZO.VirtualFitting.Features.Indicators
{
    /// <summary>
    /// Extensions for <see cref="IndicatorGroupId"/>.
    /// </summary>
    public static class IndicatorGroupIdExtensions
    {
        /// <summary>
        /// Gets the group id of the associated group.
        /// </summary>
        public static IndicatorGroupId GetGroupId(this IndicatorEvent indicatorEvent)
        {
            var indicatorEventStr = (string)indicatorEvent;

            if (indicatorEvent.IsAccessoryStreamIndicator) return IndicatorGroupId.AccessoryStream;

            if (indicatorEvent.IsVolumeControlIndicator) return IndicatorGroupId.VolumeControl;

            if (indicatorEvent.IsTinnitusIndicator) return IndicatorGroupId.Tinnitus;

            if (indicatorEvent.IsBalanceIndicator) return IndicatorGroupId.Balance;

            if (indicatorEvent.IsCrosStreamIndicator) return IndicatorGroupId.CrossStream;

            // The string from the cast is matched against nameof of the four emergency management
            // properties, which works only while each of those events is constructed with a string
            // equal to its property name.
            switch (indicatorEventStr)
            {
                case nameof(IndicatorEvent.EmergencyManagementAlertCanceled):
                case nameof(IndicatorEvent.EmergencyManagementAlertReceived):
                case nameof(IndicatorEvent.EmergencyManagementAlertSent):
                case nameof(IndicatorEvent.EmergencyManagementCommunicationFailure):
                    return IndicatorGroupId.EmergencyManagement;
            }

            if (indicatorEvent.IsPersonalAssistantIndicator) return IndicatorGroupId.PersonalAssistant;

            if (indicatorEvent.IsTuningAssistantIndicator) return IndicatorGroupId.TuningAssistant;

            if (indicatorEvent.IsOfflineModeIndicator) return IndicatorGroupId.OfflineMode;

            // Events outside every group, such as PowerOn or LowBattery, end here.
            return IndicatorGroupId.None;
        }
    }
}
