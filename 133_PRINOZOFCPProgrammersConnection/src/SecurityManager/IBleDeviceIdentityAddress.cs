using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.FCP.Programmers.Connection.SecurityManager
{
    /// <summary>
    /// What identifies a bonded BLE device: its identity address and the key that resolves its private addresses.
    /// </summary>
    public interface IBleDeviceIdentityAddress
    {
        DeviceAddress? IdentityAddress { get; }

        IIdentityResolvingKeyCollection? IdentityResolvingKey { get; }
    }
}
