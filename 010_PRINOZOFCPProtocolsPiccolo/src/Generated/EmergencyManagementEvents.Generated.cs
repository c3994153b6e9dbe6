namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Codes nine emergency alert events as 0 to 8, from acknowledgements and deliveries to a
    /// failed cancel and data retrieval.
    /// </summary>
    public enum EmergencyManagementEvents
    {
        AlertAckReceived = 0,
        AlertDelivered = 1,
        CancelAlert = 2,
        AlertConfirmed = 3,
        CancelAckReceived = 4,
        IgnoreRequest = 5,
        MobileCancelFailed = 6,
        MobileConnected = 7,
        DataRetrieved = 8,
    }
}
