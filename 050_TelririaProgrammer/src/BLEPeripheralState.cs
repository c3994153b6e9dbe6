namespace Telriria.Programmer
{
    /// <summary>Connection state of a peripheral, as its peer reports it.</summary>
    public enum BLEPeripheralState
    {
        Disconnected = 0,
        Connecting = 1,
        Connected = 2,
        Disconnecting = 3
    }
}
