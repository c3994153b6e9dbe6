using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Programmers
{
    public interface IProgrammerConnection : IHasSerialNumber, IComponentContainer, IDisposable
    {
        /// <summary>
        /// The kind of programmer behind this connection.
        /// </summary>
        ProgrammerType ProgrammerType { get; }

        /// <summary>
        /// Discovers the devices asynchronous, reporting each device through the specified
        /// reporter as it is discovered.
        /// </summary>
        /// <param name="deviceDiscoverySettings">The device discovery settings.</param>
        /// <param name="deviceReporter">The device reporter.</param>
        /// <param name="discoveryDuration">(optional) The discovery duration after which the call will return. Used to stop discovery after a predetermined amount of time. Passing <see langword="null">null</see> will not automatically stop the pairing process (client must pass <paramref name="cancellationToken"/> to cancel discovery)</param>
        /// <param name="cancellationToken">The cancellation token used to stop discovery</param>
        /// <returns>A list of programmable devices found</returns>
        Task<ICollection<IProgrammableDevice>> DiscoverDevicesAsync(IDeviceDiscoverySettings deviceDiscoverySettings = null, IProgress<IProgrammableDevice> deviceReporter = null, TimeSpan? discoveryDuration = default, CancellationToken cancellationToken = default);
        /// <summary>
        /// Starts discovery that goes on until the token is cancelled, reporting each device as it
        /// is found; unlike DiscoverDevicesAsync it returns no collection.
        /// </summary>
        Task StartDiscoveringDevicesAsync(CancellationToken cancellationToken, IProgress<IProgrammableDevice> deviceReporter, IDeviceDiscoverySettings deviceDiscoverySettings = null);

        /// <summary>
        /// Attempts to discover a connection to a device at a given <see cref="DeviceAddress"/> asynchronously.
        /// </summary>
        /// <param name="deviceAddress">The device address.</param>
        /// <param name="deviceDiscoverySettings">The device discovery settings.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>An instance of <see cref="IProgrammableDevice"/></returns>
        /// <remarks>It is recommended to call <see cref="IDeviceConnection.IsConnectedAsync()"/> to determine whether or not the target <see cref="IProgrammableDevice"/> is connected
        /// since <see cref="IDeviceConnection"/> instances may not be connected immediately since the Programmer may have placed the device connection in a pending connection state.</remarks>
        Task<IProgrammableDevice> DiscoverDeviceAsync(DeviceAddress deviceAddress, IDeviceDiscoverySettings deviceDiscoverySettings = null, CancellationToken cancellationToken = default);

        #region Program Device Properties

        /// <summary>
        /// Pings the attached programmer.
        /// </summary>
        /// <returns>True if the programmer responds to the ping command</returns>
        bool Ping();

        /// <summary>
        /// Pings the programmer asynchronously
        /// </summary>
        /// <returns>True if the programmer responds to the ping command</returns>
        Task<bool> PingAsync();

        #endregion Program Device Properties

        /// <summary>
        /// Discovers the devices, reporting each device through the specified
        /// reporter as it is discovered.
        /// </summary>
        /// <param name="deviceDiscoverySettings">The device discovery settings.</param>
        /// <param name="deviceReporter">The device reporter.</param>
        /// <returns>
        /// A list of programmable devices found
        /// </returns>
        [Obsolete("This interface will be removed in the future. Please use DiscoverDevicesAsync instead", true)]
        ICollection<IProgrammableDevice> DiscoverDevices(IDeviceDiscoverySettings deviceDiscoverySettings = null, IProgress<IProgrammableDevice> deviceReporter = null);

        /// <summary>
        /// Attempts to discover a connection to a device at a given <see cref="DeviceAddress"/>.
        /// </summary>
        /// <param name="deviceAddress">The device address.</param>
        /// <param name="deviceDiscoverySettings">The device discovery settings.</param>
        /// <returns>
        /// An instance of <see cref="IProgrammableDevice"/>
        /// </returns>
        [Obsolete("This interface will be removed in the future. Please use DiscoverDeviceAsync instead", true)]
        IProgrammableDevice DiscoverDevice(DeviceAddress deviceAddress, IDeviceDiscoverySettings deviceDiscoverySettings = null);
    }
}
