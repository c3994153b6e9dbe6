namespace ProFit.Framework.Communications
{
    /// <summary>
    /// Handles events for resetting the hearing aid to factory defaults and turning off RTD.
    /// </summary>
    /// <param name="InstrumentAddress">MAC address of the target device.</param>
    /// <param name="Success">Whether the command was successfully sent to the device for resetting the aid.</param>
    public delegate void WirelessResetAidSideCompleteEventHandler(string InstrumentAddress, bool Success);
}
