using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers.Connection.Discovery;

namespace PRINOZO.FCP.Programmers.Connection.Discovery
{
    /// <summary>
    /// Represents the set of results returned by a Bluetooth device discovery operation.
    /// </summary>
    public class BleDiscoverySessionResults : IBleDiscoverySessionResults
    {
        /// <summary>
        /// Keyed by address, so repeat advertisements from one device replace its entry rather than
        /// adding a new one. The concurrency level follows the processor count because
        /// advertisements can arrive on several threads at once.
        /// </summary>
        private readonly ConcurrentDictionary<BleDeviceAddress, IBleProgrammableDevice> _devices
            = new(Environment.ProcessorCount, 16);
        private readonly IProgress<IProgrammableDevice> _adReceivedCallback;
        private readonly BleDeviceDiscoverySettings _discoverySettings;
        private readonly CancellationTokenSource _sessionTokenSource;
        private readonly IInternalBleProgrammerConnection _internalBleProgrammerConnection;
        private readonly ICategorizedLogger _log;
        private readonly IProgrammerUserInterface _programmerUserInterface;
        private readonly bool _doesProgrammerHaveAccessToBondKeys;

        /// <summary>
        /// Initializes a new instance of the <see cref="BleDiscoverySessionResults" />
        /// class.
        /// </summary>
        /// <param name="adReceivedCallback">The callback to invoke when an
        ///     advertisement is received from a device.</param>
        /// <param name="discoverySettings">The Bluetooth device discovery settings.
        ///     </param>
        /// <param name="sessionTokenSource">A cancellation token source used to
        ///     signal an end to the current discovery session.</param>
        /// <param name="bleProgrammerConnection">
        ///     The programmer connection instance associated with this discovery
        ///     session.
        /// </param>
        /// <param name="log">A logging device.</param>
        public BleDiscoverySessionResults(IProgress<IProgrammableDevice> adReceivedCallback,
                                          BleDeviceDiscoverySettings discoverySettings,
                                          CancellationTokenSource sessionTokenSource,
                                          IInternalBleProgrammerConnection bleProgrammerConnection,
                                          ICategorizedLogger log,
                                          bool doesProgrammerHaveAccessToBondKeys = false,
                                          IProgrammerUserInterface? programmerUserInterface = null)
        {
            // This callback may be null, and reporting then does nothing.
            _adReceivedCallback = adReceivedCallback;
            _discoverySettings = discoverySettings.ThrowIfNull(nameof(discoverySettings));
            _sessionTokenSource = sessionTokenSource
                .ThrowIfNull(nameof(sessionTokenSource));
            _internalBleProgrammerConnection = bleProgrammerConnection
                .ThrowIfNull(nameof(bleProgrammerConnection));
            _log = log.ThrowIfNull(nameof(log));
            _doesProgrammerHaveAccessToBondKeys = doesProgrammerHaveAccessToBondKeys;
            // The interface may be null here; it is only handed on to the devices this class
            // creates.
            _programmerUserInterface = programmerUserInterface!;
        }

        /// <summary>
        /// Gets a collection of discovered devices.
        /// </summary>
        public IReadOnlyDictionary<BleDeviceAddress, IBleProgrammableDevice> DiscoveredDevices
            => _devices;

        /// <summary>
        /// Processes the discovery information that was received by the computer's
        /// Bluetooth interface.
        /// </summary>
        /// <param name="address">The address of the device that was discovered.</param>
        /// <param name="discoveryInformation">The discovery information for
        ///     the Bluetooth device.</param>
        /// <remarks>
        /// This will store the information for later analysis and perform
        /// any reporting that was requested when scanning for Bluetooth
        /// devices.
        /// </remarks>
        public void ProcessDiscoveryInformation(in BleDeviceAddress address,
                                                IBleDiscoveryInformation discoveryInformation)
        {
            // If we no longer wish to discover devices, ignore any inbound data, because
            // we're probably in the process of disposing of the radio hardware.
            if (_sessionTokenSource.IsCancellationRequested)
                return;

            // Which device type is created depends only on whether the programmer can reach bond
            // keys. The limited type is given no user interface.
            IBleProgrammableDevice programmableDevice = _doesProgrammerHaveAccessToBondKeys
                ? new BleProgrammableDevice(_internalBleProgrammerConnection,
                                            discoveryInformation,
                                            _log,
                                            _programmerUserInterface)
                : new LimitedBondKeyAccessBleProgrammableDevice(_internalBleProgrammerConnection,
                                                                discoveryInformation,
                                                                _log);
            // This flag is set by the update delegate only when an entry for the address already
            // existed.
            var wasInDictionary = false;
            
            // The newest advertisement always wins. The returned value is the instance that is now
            // stored, and it is the one reported below.
            programmableDevice = _devices.AddOrUpdate(address, programmableDevice,
                (e, device) =>
                {
                    wasInDictionary = true;
                    return programmableDevice;
                });

            // A first sighting is always reported. A repeat is reported only when the settings do
            // not ask for unique devices to be reported once.
            if (!wasInDictionary || !_discoverySettings.OnlyReportUniqueDevicesOnce)
                _adReceivedCallback?.Report(programmableDevice);

            // Cancelling here makes the early return at the top drop any advertisements that
            // arrive after this one.
            if (_discoverySettings.EndDiscoveryOnFirstResult)
                _sessionTokenSource.Cancel();
        }

        /// <summary>
        /// Adds the specified discovery information to the set of discovery
        /// information instances for the current discovery session without
        /// invoking any callbacks associated with a Bluetooth discovery
        /// session.
        /// </summary>
        /// <param name="address">The address of the device that was discovered.</param>
        /// <param name="discoveryInformation">The discovery information for
        ///     the Bluetooth device.</param>
        /// <remarks>
        /// This does not check if the device is already stored in a programmer
        /// connection.
        /// </remarks>
        public void AddOrUpdateDiscoveryInformationOnly(in BleDeviceAddress address,
            IBleDiscoveryInformation discoveryInformation)
        {
            // Intentionally do not use the connection from the discovery
            // information, because that will be more expensive to acquire than
            // directly using _internalBleProgrammerConnection.
            var programmableDevice =
                new BleProgrammableDevice(_internalBleProgrammerConnection,
                    discoveryInformation, _log, _programmerUserInterface);
            // This replaces any existing entry without reporting it. Unlike
            // ProcessDiscoveryInformation, it always builds the full bond-key device type.
            _devices.AddOrUpdate(address, programmableDevice, (addr, existingDevice) =>
                programmableDevice);
        }

        /// <summary>
        /// Removes the specified discovery information item from the collection.
        /// </summary>
        /// <param name="bleAddress">The Bluetooth address of a device whose
        ///     information will be removed.</param>
        public void RemoveDiscoveryInformation(in BleDeviceAddress bleAddress) =>
            _devices.TryRemove(bleAddress, out _);

        #region --- Explicit interface implementations ---

        /// <summary>
        /// The explicit interface members forward to the public methods, so both call paths behave
        /// the same.
        /// </summary>
        void IBleDiscoverySessionResults.ProcessDiscoveryInformation(in BleDeviceAddress address,
            IBleDiscoveryInformation discoveryInformation) =>
            ProcessDiscoveryInformation(in address, discoveryInformation);

        void IBleDiscoverySessionResults.AddOrUpdateDiscoveryInformationOnly(
            in BleDeviceAddress address, IBleDiscoveryInformation discoveryInformation) =>
            AddOrUpdateDiscoveryInformationOnly(in address, discoveryInformation);

        void IBleDiscoverySessionResults.RemoveDiscoveryInformation(
            in BleDeviceAddress bleAddress) => RemoveDiscoveryInformation(in bleAddress);

        #endregion
    }
}
