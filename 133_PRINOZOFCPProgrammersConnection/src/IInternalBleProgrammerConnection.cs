/*
 * Extends the public programmer connection with application-added device identities and with
 * removal, by address, of a disconnected connection from the active set.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Programmers.Connection.SecurityManager;

namespace PRINOZO.FCP.Programmers.Connection;

public interface IInternalBleProgrammerConnection : IBleProgrammerConnection, IApplicationAddedDeviceIdentity
{
    void RemoveDisconnectedConnectionFromActiveConnectionSet(
        DeviceAddress deviceAddress);
}
