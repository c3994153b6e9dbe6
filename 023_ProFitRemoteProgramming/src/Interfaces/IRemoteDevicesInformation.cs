/*
 * Exposes, for the remote devices, the remote programmer, its programmer connection and a
 * read-only pair of BLE device connections.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.Connection;
using ProFit.Framework.Components;
using ProFit.RemoteProgramming.Data.Interfaces;
using System.Security.Principal;

namespace ProFit.RemoteProgramming.Interfaces
{
    public interface IRemoteDevicesInformation
    {
        IProgrammer RemoteProgrammer { get; }
        IProgrammerConnection RemoteProgrammerConnection { get; }
        IReadOnlyPair<IBleDeviceConnection> RemoteDeviceConnections { get; }
    }
}
