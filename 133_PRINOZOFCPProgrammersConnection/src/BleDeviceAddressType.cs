namespace PRINOZO.FCP.Programmers.Connection;

/// <summary>
/// Represents an enumeration of Bluetooth device address types.
/// </summary>
public enum BleDeviceAddressType : byte
{
    /// <summary>
    /// Indicates that the device address is a randomly generated address that has not
    /// been resolved. This is used with bonded non-resolvable private addresses.
    /// </summary>
    RandomNonResolvable = 0x0,

    /// <summary>
    /// Indicates that the device address is a randomly generated
    /// resolvable private address that may or may not be resolvable by its advertising
    /// identity resolving key.
    /// </summary>
    RandomResolvable = 0x01,

    /// <summary>
    /// This is a reserved address type not available to the public
    /// addressing specifications.
    /// </summary>
    Reserved = 0x02,

    /// <summary>
    /// Indicates that the address is a randomly generated static address. This
    /// type of address can be used with any Bluetooth device, but is usually used
    /// with devices that are not bonded.
    /// </summary>
    RandomStatic = 0x03,

    /// <summary>
    /// Indicates that the device address is a static public address. Typically,
    /// this type is used with devices that support Bluetooth 4.x but are not
    /// compliant with the Bluetooth 5.x device specification.
    /// </summary>
    Public = 0xFF,

    /// <summary>
    /// Indicates that the programmer did not report which kind of address this is.
    /// </summary>
    Unknown = 0xFE
}
