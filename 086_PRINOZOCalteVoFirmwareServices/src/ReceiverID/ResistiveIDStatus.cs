namespace PRINOZO.CalteVo.FirmwareServices.ReceiverID
{
    /// <summary>
    /// Outcome of a receiver id read: a valid reading, not ready or busy yet, or why none was had.
    /// </summary>
    public enum ResistiveIDStatus
    {
        Invalid,
        Successful,
        ValidResult,
        ValidResistor,
        DataNotReady,
        DeviceIsBusy,
        InvalidData,
        ReceiverTimeout,
        UnableToDetermineReceiver,
    }
}
