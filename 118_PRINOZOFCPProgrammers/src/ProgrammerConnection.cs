/*
 * Abstract base for an open programmer connection. Subclasses supply discovery, ping and disposal.
 * The synchronous interface methods block on the asynchronous ones, and Dispose follows the
 * standard pattern.
 */
namespace PRINOZO.FCP.Programmers
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using PRINOZO.Common.ComponentFramework;
    using PRINOZO.Common.ComponentFramework.Data;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Logging;

    public abstract class ProgrammerConnection : ComponentContainer, IProgrammerConnection, IHasSerialNumber
    {
        public abstract ProgrammerType ProgrammerType { get; }

        public abstract string SerialNumber { get; }

        public abstract Task<ICollection<IProgrammableDevice>> DiscoverDevicesAsync(IDeviceDiscoverySettings deviceDiscoverySettings = null, IProgress<IProgrammableDevice> deviceReporter = null, TimeSpan? discoveryDuration = null, CancellationToken cancellationToken = default);

        public abstract Task StartDiscoveringDevicesAsync(CancellationToken cancellationToken, IProgress<IProgrammableDevice> deviceReporter, IDeviceDiscoverySettings deviceDiscoverySettings = null);

        public abstract Task<IProgrammableDevice> DiscoverDeviceAsync(DeviceAddress deviceAddress, IDeviceDiscoverySettings deviceDiscoverySettings = null, CancellationToken cancellationToken = default);

        public abstract bool Ping();

        public abstract Task<bool> PingAsync();

        /// <summary>
        /// Visible only through IProgrammerConnection. It uses a null duration and no cancellation
        /// token, and it blocks the calling thread until discovery ends.
        /// </summary>
        ICollection<IProgrammableDevice> IProgrammerConnection.DiscoverDevices(IDeviceDiscoverySettings deviceDiscoverySettings, IProgress<IProgrammableDevice> deviceReporter) =>
            DiscoverDevicesAsync(deviceDiscoverySettings, deviceReporter).AwaitSynchronously();

        /// <summary>
        /// Blocks until discovery at the single address completes, with no cancellation token.
        /// </summary>
        IProgrammableDevice IProgrammerConnection.DiscoverDevice(DeviceAddress deviceAddress, IDeviceDiscoverySettings deviceDiscoverySettings) =>
            DiscoverDeviceAsync(deviceAddress, deviceDiscoverySettings).AwaitSynchronously();

        /// <summary>
        /// Subclasses release their resources here; Dispose always passes true.
        /// </summary>
        protected abstract void Dispose(bool disposing);

        public void Dispose()
        {
            Dispose(true);
            // Suppression keeps any subclass finalizer from running after an explicit Dispose.
            GC.SuppressFinalize(this);
        }

        protected void LogSerialNumber(ICategorizedLogger logger)
        {
            // A null logger skips the line, and SerialNumber is read only when a line is logged.
            logger?.Debug("Programmer Serial Number: " + SerialNumber);
        }
    }
}
