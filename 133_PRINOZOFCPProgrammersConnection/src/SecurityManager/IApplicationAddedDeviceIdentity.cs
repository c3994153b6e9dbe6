using System;

namespace PRINOZO.FCP.Programmers.Connection.SecurityManager
{
    /// <summary>
    /// Raises <see cref="ApplicationAddedDeviceIdentity"/> when the application adds a device identity.
    /// </summary>
    public interface IApplicationAddedDeviceIdentity
    {
        event EventHandler<IBleDeviceIdentity> ApplicationAddedDeviceIdentity;
    }
}
