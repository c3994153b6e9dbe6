namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation
{
    /// <summary>
    /// Values of the device's MDA_FirmwareUpdateStatus parameter.
    /// </summary>
    public enum FirmwareUpdateState : uint
    {
        Idle = 0,
        NotInProgress = Idle,
        InitializationInProgress = 1,
        Success = 2
    }
}
