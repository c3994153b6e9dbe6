namespace PRINOZO.FCP.ProgrammerSDK.BLE.Framework
{
    /// <summary>
    /// State of a hearing aid connection as its BLEAidConnection reports it.
    /// </summary>
    public enum ConnectionState
    {
        Disconnected,
        PartiallyConnected,
        Connected,
        Disconnecting,
        Closed,
        Testing,
        BatteryPowerPossible
    }
}
