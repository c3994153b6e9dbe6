/*
 * Emergency management events that can be enqueued on the device, each with a fixed value from 0
 * to 6.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.EmergencyManagement
{
    public enum EmergencyManagementEventCode
    {
        AlertAcknowledgementRecieved = 0,
        AlertDelivered = 1,
        CancelAlert = 2,
        AlertConfirmed = 3,
        CancelAcknowledgementRecieved = 4,
        IgnoreAlertRequest = 5,
        MobileApplicationCancelFailure = 6,
    }
}
