namespace PRINOZO.FCP.Programmers.BLE.WindowsBluetooth;

/// <summary>
/// This exception is thrown when we're no longer sure whether we're talking to the same device we started
/// talking to. For example, if we're using Bluetooth BR/EDR and so we can't investigate the Random Resolvable
/// Address after boot.
/// </summary>
public class BleDeviceIdentityLostException : Exception
{
    /// <summary>
    /// Thrown when the device being talked to may no longer be the one the session started with.
    /// </summary>
    public BleDeviceIdentityLostException(string message) : base(message) { }
    public BleDeviceIdentityLostException(string message, Exception innerException) : base(message, innerException) { }
}
