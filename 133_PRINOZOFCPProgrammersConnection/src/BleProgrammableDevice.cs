/*
 * Describes one discovered BLE peripheral and opens connections to it through the programmer
 * connection that found it. The constructor copies the address, address type, signal strength,
 * advertising data and the connectable and scannable flags from the discovery information, so
 * those values stay fixed. DeviceIdentity and BondExists are looked up again in the programmer's
 * identity store on each read. Every open call goes through one private path: connect to the
 * peripheral on the programmer, then wrap the result with BleDeviceConnection.CreateAsync. If
 * either step fails, the partly opened connection is disposed and the exception is rethrown.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers.Connection.Discovery;
using PRINOZO.FCP.Programmers.Connection.SecurityManager;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Programmers.Connection
{
    /// <summary>Class referencing an external device, with the intent of establishing a connection to it.</summary>
    public class BleProgrammableDevice : IBleProgrammableDevice
    {
        public DeviceAddress DeviceAddress { get; }

        /// <summary>When not null, this device's identity has been seen by the host application.</summary>
        /// <remarks>
        /// When this is not null, the device can be bonded, and the host programmer can have established a
        /// connection to this device according to the device's identity information.
        /// </remarks>
        public IBleDeviceIdentity DeviceIdentity
        {
            get
            {
                // The second argument is true only for a random resolvable address. The Boolean
                // result of TryGetValue is ignored, and the out value is returned directly.
                _bleProgrammerConnection.BleDeviceIdentityStore.TryGetValue(
                    DeviceAddress, BleAddressType == BleDeviceAddressType.RandomResolvable,
                    out var identity);
                return identity;
            }
        }

        public BleDeviceAddressType BleAddressType { get; }

        /// <summary>
        /// True only when an identity was found and it carries an identity address; a found
        /// identity without one still counts as not identified.
        /// </summary>
        public bool IsIdentified => DeviceIdentity?.IdentityAddress != null;

        public Side Side => Side.None;

        public bool IsWireless => true;

        public IReadOnlyDictionary<AdvertisingDataType, IReadOnlyList<IBleAdvertisingData>> AdvertisingData { get; }
        public bool Scannable { get; }

        /// <summary>
        ///  If a LTK is present, it is assumed that there is a bond.
        /// </summary>
        public virtual bool BondExists => DeviceIdentity?.PeripheralBondKeys?.LongTermKey != null;
        public bool Connectable { get; }

        private readonly IBleProgrammerConnection _bleProgrammerConnection;
        private readonly IProgrammerUserInterface _programmerUserInterface;
        private readonly ICategorizedLogger _logger;
        public int SignalStrength { get; }

        /// <summary>
        /// The programmer connection itself serves as the programmer's serial-number identity.
        /// </summary>
        public IHasSerialNumber ProgrammerId => _bleProgrammerConnection;

        public BleProgrammableDevice(
            IBleProgrammerConnection bleProgrammerConnection,
            IBleDiscoveryInformation discoveryInfo,
            ICategorizedLogger logger,
            IProgrammerUserInterface programmerUserInterface = null)
        {
            discoveryInfo.ThrowIfNull(nameof(discoveryInfo));
            _bleProgrammerConnection = bleProgrammerConnection.ThrowIfNull(nameof(bleProgrammerConnection));
            _programmerUserInterface = programmerUserInterface;
            _logger = logger.ThrowIfNull(nameof(logger));
            DeviceAddress = discoveryInfo.DeviceAddress;
            BleAddressType = discoveryInfo.BleAddressType;
            SignalStrength = discoveryInfo.SignalStrength;
            AdvertisingData = discoveryInfo.AdvertisingData;
            Connectable = discoveryInfo.Connectable;
            Scannable = discoveryInfo.Scannable;
        }

        internal BleProgrammableDevice()
        {
        }

        public IDeviceConnection Open()
        {
            // Blocks the caller until the asynchronous open completes, following the same path as
            // OpenAsync.
            return OpenAsync().AwaitSynchronously();
        }

        public async Task<IDeviceConnection> OpenAsync()
        {
            // Passes no connection parameters, so the programmer connection receives null for
            // them.
            return await OpenAsyncImplementation().ConfigureAwait(false);
        }

        public Task<IBleDeviceConnection> OpenAsync(
            double connectionIntervalMilliseconds, int supervisionTimeoutMilliseconds,
            int latencyConnectionEvents = 0)
        {
            // Example: OpenAsync(7.5, 4000) builds parameters with a 7.5 ms interval, a 4000 ms
            // supervision timeout and a latency of 0 connection events.
            IBleConnectionParameters connectionParameters = new BleConnectionParameters(
                connectionIntervalMilliseconds, supervisionTimeoutMilliseconds, latencyConnectionEvents);
            return OpenAsyncImplementation(connectionParameters);
        }

        private async Task<IBleDeviceConnection> OpenAsyncImplementation(
            IBleConnectionParameters connectionParameters = null)
        {
            // Declared outside the try so the catch block can log its address and dispose it if
            // the wrapping step fails after connecting.
            IExtendedBleDeviceConnection peripheralConnection = null;
            try
            {
                _logger.Info($"Attempting to open a connection to BLE programmable device {DeviceAddress} ({nameof(BleAddressType)}:{BleAddressType})");

                // First, connect to the peripheral.
                peripheralConnection =
                    await _bleProgrammerConnection.ConnectToBleDeviceAsync(
                        DeviceAddress, BleAddressType == BleDeviceAddressType.Public, connectionParameters)
                        .ConfigureAwait(false);

                // Only reached once a peripheral connection exists; if CreateAsync throws, the
                // catch below disposes that connection so it is not left open.
                return await BleDeviceConnection.CreateAsync(peripheralConnection, _logger, _programmerUserInterface)
                    .ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // When the connect call itself throws, peripheralConnection is still null, so the
                // address in this message is empty. The exception object is attached only when the
                // logger's level is Debug or lower; at other levels only the message is logged.
                _logger.Error($"Caught exception {e.Message} attempting to connect to peripheral {peripheralConnection?.DeviceAddress}.", 
                    _logger.GetLogLevel() <= LogLevel.Debug ? e : null);

                // Errors from Dispose are swallowed so that the original exception, not a cleanup
                // failure, reaches the caller.
                try
                {
                    // ReSharper disable once SuspiciousTypeConversion.Global - intentionally using as for interface check with more appropriate typing
                    (peripheralConnection as IDisposable)?.Dispose();
                }
                catch
                {
                }
                // A bare throw keeps the original stack trace.
                throw;
            }
        }

        /// <summary>
        /// Read live from the programmer connection, not copied at construction.
        /// </summary>
        public IBleConnectionParameters DefaultConnectionParameters => _bleProgrammerConnection.DefaultBleConnectionParameters;

        /// <summary>
        /// Without transceiver information the text is "BLE: " followed by the address. With it,
        /// the address is followed by the transceiver's name and serial number.
        /// </summary>
        public override string ToString()
        {
            // ReSharper disable once ConvertIfStatementToReturnStatement
            if (_bleProgrammerConnection.BleTransceiverInformation == null)
                return string.Format(System.Globalization.CultureInfo.InvariantCulture,
                    "BLE: {0}", DeviceAddress.ToString(""));

            return string.Format(System.Globalization.CultureInfo.InvariantCulture,
                "Device {0} connected to {1} {2}", 
                DeviceAddress.ToString(""),
                _bleProgrammerConnection.BleTransceiverInformation.Name,
                _bleProgrammerConnection.BleTransceiverInformation.SerialNumber);
        }
    }
}
