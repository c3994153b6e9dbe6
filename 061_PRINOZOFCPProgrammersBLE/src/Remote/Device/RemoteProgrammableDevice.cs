/*
 * Holds the settings for one side of a remote programmer and creates a single
 * RemoteDeviceConnection for it through a factory the first time it is opened. Later opens hand
 * back that same connection and call ConnectAsync only when IsConnectedAsync reports false. The
 * synchronous Open and the explicit interface OpenAsync both go through the public OpenAsync.
 * Equality compares side, address, MTU and the set of service keys.
 */
namespace PRINOZO.FCP.Programmers.BLE.Remote.Device
{
    #region Using Statements
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Threading.Tasks;
    using PRINOZO.Common.ComponentFramework.Data;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Logging;
    using PRINOZO.FCP.Programmers.BLE.Remote.Device;
    using PRINOZO.FCP.Programmers.BLE.Remote.Programmer;
    using PRINOZO.FCP.Programmers.Connection.Gatt;
    #endregion

    /// <summary>Represents an individual device on the remote programmer.</summary>
    public class RemoteProgrammableDevice : IRemoteProgrammableDevice, IEquatable<RemoteProgrammableDevice>
    {
        private ICategorizedLogger _logger;
        private IRemoteProgrammerMessageHandler _messageHandler;
        /// <summary>
        /// Null until the first OpenAsync call and reused afterwards, so ProgrammerId needs a prior
        /// open to have a connection to read from.
        /// </summary>
        private IRemoteDeviceConnection _remoteDeviceConnection;
        private IRemoteDeviceConnectionFactory _remoteDeviceConnectionFactory;
        /// <summary>
        /// Handed unchanged to the connection factory; Equals compares only its keys, not the
        /// characteristic lists.
        /// </summary>
        private IDictionary<Uuid, IEnumerable<Uuid>> _serviceAndCharacteristicDictionary;
        private int _mtu;

        #region Implementation of IPhysicalDeviceConnection

        public Side Side { get; private set; }

        public bool IsWireless => true;

        public DeviceAddress DeviceAddress { get; private set; }

        public IHasSerialNumber ProgrammerId => _remoteDeviceConnection.ProgrammerId;

        #endregion

        #region Constructor
        /// <summary>Called from within programmer factory method.</summary>
        internal RemoteProgrammableDevice(
            ICategorizedLogger logger, Side side, IRemoteProgrammerMessageHandler messageHandler, int mtu, IDictionary<Uuid, IEnumerable<Uuid>> serviceAndCharacteristicDictionary,
            IRemoteDeviceConnectionFactory remoteDeviceConnectionFactory = null)
        {
            // Rejects every side other than Left or Right, including None, before any field is
            // set.
            if (side != Side.Left && side != Side.Right)
                throw new ArgumentOutOfRangeException(nameof(side),
                    FormattableString.Invariant($"Must be either {Side.Left} or {Side.Right}"));

            // Left maps to LeftChannel and Right to RightChannel; the check above leaves only
            // these two cases.
            DeviceAddress = side == Side.Left ? WiredAddresses.LeftChannel : WiredAddresses.RightChannel;
            _mtu = mtu.ThrowIfOutOfBounds(nameof(mtu), 20, int.MaxValue);
            serviceAndCharacteristicDictionary.ThrowIfNullOrEmpty(nameof(serviceAndCharacteristicDictionary));
            _serviceAndCharacteristicDictionary = serviceAndCharacteristicDictionary;
            _messageHandler = messageHandler.ThrowIfNull(nameof(messageHandler));
            Side = side;
            _logger = logger.ThrowIfNull(nameof(logger));
            // Without an injected factory a default RemoteDeviceConnectionFactory is used, so the
            // parameter lets callers supply another connection source.
            _remoteDeviceConnectionFactory = remoteDeviceConnectionFactory ?? new RemoteDeviceConnectionFactory();
        }

        /// <summary>
        /// Leaves every field at its default; no factory, handler or logger is set by this
        /// constructor.
        /// </summary>
        internal RemoteProgrammableDevice()
        {
        }

        #endregion

        #region Implementation of IProgrammableDevice
        /// <summary>Opens the connection to the BLE device.</summary>
        /// <returns>
        /// Returns a <see cref="T:PRINOZO.FCP.Programmers.IDeviceConnection" />
        /// </returns>
        public IDeviceConnection Open()
        {
            // Blocks the caller until the asynchronous open finishes.
            return OpenAsync().AwaitSynchronously();
        }

        /// <summary>
        /// Explicit implementation lets the interface return IDeviceConnection while the public
        /// OpenAsync returns the narrower IRemoteDeviceConnection.
        /// </summary>
        async Task<IDeviceConnection> IProgrammableDevice.OpenAsync()
        {
            return await OpenAsync().ConfigureAwait(false);
        }

        /// <summary>Opens the connection to the BLE device.</summary>
        /// <returns>
        /// Returns a <see cref="T:PRINOZO.FCP.Programmers.IDeviceConnection" />
        /// </returns>
        public async Task<IRemoteDeviceConnection> OpenAsync()
        {
            if (_remoteDeviceConnection == null)
            {
                _remoteDeviceConnection = _remoteDeviceConnectionFactory.GetRemoteDeviceConnection(_logger, _messageHandler, Side, _mtu, _serviceAndCharacteristicDictionary);
            }

            // For the default connection type, ConnectAsync subscribes to the message handler's
            // events each time it runs, so this check keeps an already connected instance from
            // subscribing twice.
            if (!await _remoteDeviceConnection.IsConnectedAsync().ConfigureAwait(false))
            {
                await _remoteDeviceConnection.ConnectAsync().ConfigureAwait(false);
            }

            return _remoteDeviceConnection;
        }

        #endregion

        #region Implementation of IEquatable
        
        /// <summary>
        /// Services match as a set of keys: maps keyed {A, B} and {B, A} are equal, while {A}
        /// against {A, B} fails the count test first.
        /// </summary>
        public bool Equals(RemoteProgrammableDevice other)
        {
            if (other is null)
                return false;

            // The key test requires both devices to expose the same set of services.
            // GetHashCode is not overridden to match.
            return Side == other.Side && DeviceAddress == other.DeviceAddress && _mtu == other._mtu &&
                   _serviceAndCharacteristicDictionary.Count == other._serviceAndCharacteristicDictionary.Count &&
                   _serviceAndCharacteristicDictionary.Keys.All(other._serviceAndCharacteristicDictionary.Keys.Contains);
        }
        #endregion
    }
}
