using System;

namespace PRINOZO.FCP.Programmers.Connection.SecurityManager
{
    /// <summary>
    /// Raises <see cref="DeviceIdentified"/> when a connected device's identity becomes known.
    /// </summary>
    public interface IDeviceIdentityResolved
    {
        event EventHandler<DeviceIdentifiedEventArgs> DeviceIdentified;
    }
}
