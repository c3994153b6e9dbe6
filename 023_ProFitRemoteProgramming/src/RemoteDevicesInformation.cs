using JetBrains.Annotations;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.Connection;
using ProFit.Framework.Components;
using ProFit.RemoteProgramming.Interfaces;
using PRINOZO.Common.Extensions.System;

namespace ProFit.RemoteProgramming
{
    /// <summary>
    /// Remote Devices Information class
    /// </summary>
    public class RemoteDevicesInformation : IRemoteDevicesInformation
    {
        /// <summary>
        /// Remote Programmer
        /// </summary>
        [NotNull]
        public IProgrammer RemoteProgrammer { get; }

        /// <summary>
        /// Remote device connections
        /// </summary>
        [NotNull]
        public IReadOnlyPair<IBleDeviceConnection> RemoteDeviceConnections { get; }

        /// <summary>
        /// Remote Programmer Connection
        /// </summary>
        [NotNull]
        public IProgrammerConnection RemoteProgrammerConnection { get; }

        /// <summary>
        /// Parameterized constructor.
        /// </summary>
        /// <param name="remoteProgrammer">Instance of the remote programmer object.</param>
        /// <param name="programmerConnection">Instance of the remote programmer connection object.</param>
        /// <param name="leftRemoteDeviceConnection">Instance of the left remote device connection object.</param>
        /// <param name="rightRemoteDeviceConnection">Instance of the right remote device connection object.</param>
        public RemoteDevicesInformation([NotNull] IProgrammer remoteProgrammer, [NotNull] IProgrammerConnection programmerConnection, [NotNull]IBleDeviceConnection leftRemoteDeviceConnection, [NotNull]IBleDeviceConnection rightRemoteDeviceConnection)
        {
            // Left always goes first and right second in the pair; arguments are stored as given
            // without null checks despite the annotations.
            RemoteDeviceConnections = new Pair<IBleDeviceConnection>(leftRemoteDeviceConnection, rightRemoteDeviceConnection);
            RemoteProgrammerConnection = programmerConnection;
            RemoteProgrammer = remoteProgrammer;
        }
    }
}
