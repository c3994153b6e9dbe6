/*
 * Wraps one Speedport programmer, identified by its device path, behind the generic programmer
 * connection. It logs in, publishes command objects, probes the left and right I2C channels for
 * devices, and forwards raw I2C reads and writes, voltage changes, flushes and resets to the SDK.
 * One AsyncLock serialises hardware traffic: public members take it and then call the *Internal
 * variants, which assume it is already held. The lock is not reentrant, so an Internal method must
 * never call a locking public one. CreateAsync runs OpenAsync once; Dispose logs out and blocks
 * further use.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Programmers.Commands;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Programmers.SpeedPort.Commands;
using PRINOZO.FCP.ProgrammerSDK.Speedport.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using YAXLib;
using PRINOZO.Common.Extensions.System;
using Nito.AsyncEx;
using PRINOZO.Common.Logging;
using PRINOZO.Common.ComponentFramework.Utils;

namespace PRINOZO.FCP.Programmers.SpeedPort
{
    public partial class SpeedportProgrammerConnection : ProgrammerConnection, ICanOpenWiredDeviceConnection, IHasSerialNumber, IRemoveFromWiredProgrammerConnectionMap, ICanUpdateProgrammerFirmware
    {
        public override ProgrammerType ProgrammerType
        {
            get
            {
                return ProgrammerType.Speedport;
            }
        }

        /// <summary>
        /// Channels probed by DiscoverDevicesAsync, in this order. The result list is sized to this
        /// length, and at most one device per channel is returned.
        /// </summary>
        private readonly Side[] _channels = new Side[] { Side.Left, Side.Right };

        private readonly ProgrammerSDK.Speedport.Interfaces.ISpeedPortProgrammer _sdkProgrammer;
        private readonly ProgrammerSDK.Speedport.Interfaces.II2CProtocol _sdkProtocol;
        private readonly string _devicePath;
        private readonly ICategorizedLogger _logger;
        private readonly ICommonDataPath _commonDataPath;
        private readonly IInternalWiredProgrammerConnectionMap _connectionMap;
        /// <summary>
        /// Keeps multi-step exchanges, such as the write-then-read status probe, from interleaving
        /// between callers. Synchronous members use Lock and asynchronous ones use LockAsync on
        /// this same instance.
        /// </summary>
        private readonly AsyncLock _communicationLock = new AsyncLock();

        private const byte EzairoReadStatusCommandCode = (byte)'S'; // 83
        private const byte EzairoDebugPortSlaveAddress = 0x60; // 96;

        /// <summary>
        /// Zero until login completes in OpenAsync. As a uint it is copied by value into the
        /// commands, so they must be constructed after it is set.
        /// </summary>
        private uint _loginToken;
        /// <summary>
        /// Starts as an empty container so CreateCommandSet has something to return before open.
        /// OpenAsync replaces it with the populated one.
        /// </summary>
        private DependencyResolvingContainer _components;
        /// <summary>
        /// Once true, ThrowIfConnectionIsClosed throws and IsDeviceConnectedInternal answers false.
        /// </summary>
        private bool _disposed;

        public override string SerialNumber
        {
            get
            {
                return SpeedportProgrammer.GetSerialNumber(_devicePath);
            }
        }

        public virtual bool IsOpen { get; protected set; }

        /// <summary>
        /// Sets only the logger and protocol. Every other readonly field stays null, including the
        /// programmer, device path, connection map and data path.
        /// </summary>
        protected SpeedportProgrammerConnection(ProgrammerSDK.Speedport.Interfaces.II2CProtocol protocol, ICategorizedLogger logger)
        {
            _logger = logger;
            _sdkProtocol = protocol;
        }

        /// <summary>
        /// Rejects a null path, programmer, protocol, logger or data path via ThrowIfNull. Apart
        /// from the mutex setting it does not touch the hardware; login happens later in OpenAsync.
        /// </summary>
        private SpeedportProgrammerConnection(string devicePath, ICategorizedLogger logger, ICommonDataPath commonDataPath, ProgrammerSDK.Speedport.Interfaces.ISpeedPortProgrammer programmer, ProgrammerSDK.Speedport.Interfaces.II2CProtocol protocol, Connection.IInternalWiredProgrammerConnectionMap connectionMapOverride = null)
        {
            devicePath.ThrowIfNull(nameof(devicePath));
            programmer.ThrowIfNull(nameof(programmer));
            protocol.ThrowIfNull(nameof(protocol));
            logger.ThrowIfNull(nameof(logger));
            commonDataPath.ThrowIfNull(nameof(commonDataPath));

            _sdkProgrammer = programmer;
            _sdkProtocol = protocol;
            _devicePath = devicePath;
            _logger = logger;

            // Passes false to the SDK at construction; SetMultiThreadMutex can change this later.
            _sdkProgrammer.IgnoreThreadAccessMutex(false);

            _commonDataPath = commonDataPath;
            // Without an override, the map is built around this connection. The map, not the
            // connection itself, is what ForceDeviceDiscovery and discovered devices receive.
            _connectionMap = connectionMapOverride ?? new WiredProgrammerConnectionMap(this, _logger);

            _components = new DependencyResolvingContainer(Enumerable.Empty<object>());
        }

        /// <summary>
        /// Runs once per instance: a disposed connection or one that is already open throws.
        /// </summary>
        private async Task OpenAsync()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(nameof(SpeedportProgrammerConnection));
            }

            if (IsOpen)
            {
                throw new InvalidOperationException("Cannot open simultaneous connections to a Speedport.");
            }

            // Must be set before logging in, because LogInAsync calls FlushInternal, which throws
            // through ThrowIfConnectionIsClosed unless IsOpen is already true.
            IsOpen = true;
            var loginToken = await LogInAsync().ConfigureAwait(false);
            _loginToken = loginToken;

            // Each command receives the now valid login token and the shared SDK objects.
            // ReinitializeCommandSet follows, and CreateCommandSet returns this container.
            _components = new DependencyResolvingContainer(new object[]
            {
                new SpeedportGetProgrammerFirmwareCommand(_sdkProgrammer, _devicePath),
                new SpeedportResetCommand(_sdkProgrammer, _devicePath),

                new SpeedportGetProgrammerSerialNumberCommand(_sdkProgrammer, _devicePath),
                new SpeedportGetMaxMsgSizeCommand(_sdkProgrammer, _devicePath),

                new SpeedportPowerCycleAttachedDevicesCommand(_sdkProtocol, _loginToken),
                new SpeedportForceDeviceDiscoveryCommand(_connectionMap),
                new SpeedportSetOutputVoltageCommand(_sdkProtocol, _loginToken),
            }, logger: _logger);

            ReinitializeCommandSet();
        }

        /// <summary>
        /// Requires an open connection and holds the lock for the whole update, so no other
        /// exchange reaches the programmer meanwhile. The blocking update helper runs on a pool
        /// thread and receives UpdateSpeedPortFirmwareIfOutOfDate as the callback that performs the
        /// SDK update.
        /// </summary>
        public async Task UpdateFirmwareIfOutOfDateAsync()
        {
            ThrowIfConnectionIsClosed();

            using (await _communicationLock.LockAsync().ConfigureAwait(false))
            {
                await Task.Run(() =>
                {
                    ProgrammerConnectionFirmwareUpdate.UpdateFirmwareIfOutOfDate(UpdateSpeedPortFirmwareIfOutOfDate, ProgrammerConnectionFirmwareUpdate.DoesFirmwareUpdateDirectoryExist, SpeedportProgrammer.ProgrammerTypeName, _commonDataPath, _logger);
                }).ConfigureAwait(false);
            }
        }

        protected override DependencyResolvingContainer CreateCommandSet()
        {
            return _components;
        }

        /// <summary>
        /// Depends on the token from login, so it only works after OpenAsync.
        /// </summary>
        private bool UpdateSpeedPortFirmwareIfOutOfDate(string firmwarePath)
        {
            return _sdkProgrammer.UpdateFirmwareIfOutOfDate(_loginToken, firmwarePath);
        }

        /// <summary>
        /// Runs under the lock on a pool thread: flush any leftover session, log in, configure
        /// voltage, pull-ups and I2C setup with the new token, then read the firmware version once.
        /// Only a Login failure is wrapped in ProgrammerException; exceptions from the
        /// configuration calls propagate as they are.
        /// </summary>
        private async Task<uint> LogInAsync()
        {
            using (await _communicationLock.LockAsync().ConfigureAwait(false))
            {
                return await Task.Run(() =>
                {
                    if (FlushInternal())
                    {
                        _logger.Warn("The Speedport needed to be flushed before opening a connection to it. A previous Speedport programming session likely ended abruptly.");
                    }

                    uint loginToken;
                    try
                    {
                        loginToken = _sdkProgrammer.Login(_devicePath);
                    }
                    catch (Exception e)
                    {
                        throw new ProgrammerException("SpeedPortProgrammerConnection::Login - Unable to login to the programmer", e);
                    }

                    // The same 1350 as NormalMilliVoltage in the power-cycle command.
                    _sdkProtocol.SetVoltage(loginToken, 1350);
                    _sdkProtocol.SetPullups(loginToken, 1285);
                    _sdkProtocol.I2CSetup(loginToken, 1, 100, 100);
                    _sdkProgrammer.GetEmbeddedSoftwareVersion(_devicePath);

                    return loginToken;
                }).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Disposal is checked first, so a disposed connection reports ObjectDisposedException, not
        /// InvalidOperationException.
        /// </summary>
        private void ThrowIfConnectionIsClosed()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("SpeedportProgrammerConnection");
            }

            if (!IsOpen)
            {
                throw new InvalidOperationException("A connection to the Speedport must be opened before this operation can be performed.");
            }
        }

        /// <summary>
        /// Probes Left, then Right, one at a time while holding the lock across both, so devices
        /// come back in that order. The list is empty when nothing answers. The token passed to
        /// Task.Run only prevents a probe that has not yet started.
        /// </summary>
        public override async Task<ICollection<IProgrammableDevice>> DiscoverDevicesAsync(IDeviceDiscoverySettings deviceDiscoverySettings = null, IProgress<IProgrammableDevice> deviceReporter = null, TimeSpan? discoveryDuration = null, CancellationToken cancellationToken = new CancellationToken())
        {
            ThrowIfConnectionIsClosed();
            var discoveredDevices = new List<IProgrammableDevice>(_channels.Length);

            using (await _communicationLock.LockAsync().ConfigureAwait(false))
            {
                foreach (var eachChannel in _channels)
                {
                    var device = await Task.Run(() =>
                        DiscoverDeviceInternal(eachChannel), cancellationToken).ConfigureAwait(false);

                    if (device != null)
                    {
                        discoveredDevices.Add(device);
                    }
                }
            }

            return discoveredDevices;
        }

        /// <summary>
        /// Creates a new device connection object for the side on every call, without a hardware
        /// check or the lock.
        /// </summary>
        public IWiredDeviceConnection OpenDeviceConnection(Side side)
        {
            return new SpeedportDeviceConnection(side, this);
        }

        /// <summary>
        /// The cast requires the map, including any override, to implement
        /// IRemoveFromWiredProgrammerConnectionMap; otherwise it throws InvalidCastException.
        /// </summary>
        public void RemoveFromProgrammerConnectionMap(Side side)
        {
            ((IRemoveFromWiredProgrammerConnectionMap)_connectionMap).RemoveFromProgrammerConnectionMap(side);
        }

        public override async Task<IProgrammableDevice> DiscoverDeviceAsync(DeviceAddress deviceAddress, IDeviceDiscoverySettings deviceDiscoverySettings = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            ThrowIfConnectionIsClosed();

            // Any address that maps to Side.None is rejected, leaving only the wired left and
            // right channels.
            var side = WiredAddresses.GetWiredSide(deviceAddress);
            if (side == Side.None)
            {
                throw new ArgumentOutOfRangeException("deviceAddress", $"Only {nameof(WiredAddresses)}.{nameof(WiredAddresses.LeftChannel)} or {nameof(WiredAddresses)}.{nameof(WiredAddresses.RightChannel)} are allowed.");
            }

            return await DiscoverDeviceAsync(side).ConfigureAwait(false);
        }

        public override Task StartDiscoveringDevicesAsync(CancellationToken cancellationToken, IProgress<IProgrammableDevice> deviceReporter, IDeviceDiscoverySettings deviceDiscoverySettings = null)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Synchronous form of DiscoverDeviceAsync(Side). It returns null when nothing answers and
        /// throws when the connection is closed.
        /// </summary>
        public SpeedportProgrammableDevice DiscoverDevice(Side channel)
        {
            using (_communicationLock.Lock())
            {
                return DiscoverDeviceInternal(channel);
            }
        }

        /// <summary>
        /// The caller must hold the lock. A device object is created only when the status probe
        /// succeeds.
        /// </summary>
        private SpeedportProgrammableDevice DiscoverDeviceInternal(Side channel)
        {
            ThrowIfConnectionIsClosed();

            SpeedportProgrammableDevice device = null;
            if (IsDeviceConnectedInternal(channel))
            {
                device = new SpeedportProgrammableDevice(channel, _connectionMap);
            }

            return device;
        }

        public async Task<SpeedportProgrammableDevice> DiscoverDeviceAsync(Side channel)
        {
            using (await _communicationLock.LockAsync().ConfigureAwait(false))
            {
                return await Task.Run(() =>
                {
                    return DiscoverDeviceInternal(channel);
                }).ConfigureAwait(false);
            }
        }

        public bool IsDeviceConnected(Side channel)
        {
            using (_communicationLock.Lock())
            {
                return IsDeviceConnectedInternal(channel);
            }
        }

        /// <summary>
        /// Unlike most members, this answers false instead of throwing when the connection is
        /// closed or disposed. The probe writes the status command byte to the debug-port slave
        /// address and asks for two bytes; a reply of any other length counts as absent.
        /// </summary>
        private bool IsDeviceConnectedInternal(Side channel)
        {
            if (!IsOpen || _disposed)
            {
                return false;
            }

            try
            {
                _sdkProtocol.I2CWrite(_loginToken, SpeedportProgrammer.ChannelNumber(channel), EzairoDebugPortSlaveAddress, true, new[] { EzairoReadStatusCommandCode });
                var responseBytes = _sdkProtocol.I2CRead(_loginToken, SpeedportProgrammer.ChannelNumber(channel), EzairoDebugPortSlaveAddress, true, 250, 2);

                if (responseBytes.Length != 2)
                {
                    return false;
                }
            }
            catch
            {
                // Any SDK exception counts as absent once the programmer has been flushed. An
                // exception from the flush itself is not caught and leaves the method.
                _sdkProgrammer.Flush(_devicePath);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs the locking synchronous check on a pool thread, so waiting for the lock blocks that
        /// thread rather than the caller.
        /// </summary>
        public Task<bool> IsDeviceConnectedAsync(Side channel)
        {
            return Task.Run(() =>
            {
                return IsDeviceConnected(channel);
            });
        }

        /// <summary>
        /// Holds the lock across a write of 0x05 to address 0x40 (64, the default address of Write
        /// and Read) and a two-byte read. It answers true only when at least two bytes return and
        /// the first is non-zero. The Internal helpers perform the closed check, and SDK exceptions
        /// are not caught here.
        /// </summary>
        public async Task<bool> IsZenrovioAidAsync(Side side)
        {
            using (await _communicationLock.LockAsync().ConfigureAwait(false))
            {
                await WriteInternalAsync(new byte[] { 0x05 }, SpeedportProgrammer.ChannelNumber(side), 0x40).ConfigureAwait(false);
                var responseBytes = await ReadInternalAsync(2, SpeedportProgrammer.ChannelNumber(side), 0x40).ConfigureAwait(false);

                return responseBytes.Length >= 2 && responseBytes[0] > 0;
            }
        }

        /// <summary>
        /// Checks state before taking the lock, then sends the SDK ping with the login token.
        /// </summary>
        public override bool Ping()
        {
            ThrowIfConnectionIsClosed();
            using (_communicationLock.Lock())
            {
                return _sdkProgrammer.Ping(_loginToken);
            }
        }

        public override async Task<bool> PingAsync()
        {
            ThrowIfConnectionIsClosed();
            using (await _communicationLock.LockAsync().ConfigureAwait(false))
            {
                return await Task.Run(() =>
                {
                    return _sdkProgrammer.Ping(_loginToken);
                }).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Only acts on the first call, and only when disposing is true. It takes the lock so an
        /// in-flight exchange finishes first, then marks the instance disposed, disposes the map
        /// and logs out if the session was open. A logout failure is logged at Info level and
        /// swallowed so disposal still completes.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                using (_communicationLock.Lock())
                {
                    _disposed = true;//Don't allow new communication

                    _connectionMap.Dispose();

                    if (IsOpen)
                    {
                        try
                        {
                            _sdkProgrammer.Logout(_loginToken);
                        }
                        catch (Exception loggoutException)
                        {
                            _logger.Info("Error while disposing SpeedportProgrammerConnection. Logout from the Speedport failed.", loggoutException);
                        }
                        IsOpen = false;
                    }
                }
            }
        }

        /// <summary>
        /// The value goes straight to SetVoltage, as the millivolt constants of the power-cycle
        /// command do. The closed check runs inside the lock, so disposal cannot come between check
        /// and call.
        /// </summary>
        public void SetVBatVoltage(ushort ioVoltage)
        {
            using (_communicationLock.Lock())
            {
                ThrowIfConnectionIsClosed();
                _sdkProtocol.SetVoltage(_loginToken, ioVoltage);
            }
        }

        public async Task SetVBatVoltageAsync(ushort ioVoltage)
        {
            await Task.Run(() =>
            {
                SetVBatVoltage(ioVoltage);
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Takes no lock and checks only disposal, so it works before open and alongside another
        /// exchange.
        /// </summary>
        public void SetMultiThreadMutex(bool disable)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("SpeedportProgrammerConnection");
            }
            _sdkProgrammer.IgnoreThreadAccessMutex(disable);
        }

        /// <summary>
        /// Returns the SDK Flush result; LogInAsync treats true as meaning a flush was needed.
        /// </summary>
        public bool Flush()
        {
            using (_communicationLock.Lock())
            {
                return FlushInternal();
            }
        }

        /// <summary>
        /// The caller must hold the lock. Because of the open check, calling this from LogInAsync
        /// relies on OpenAsync having set IsOpen first.
        /// </summary>
        private bool FlushInternal()
        {
            ThrowIfConnectionIsClosed();
            return _sdkProgrammer.Flush(_devicePath);
        }

        public async Task<bool> FlushAsync()
        {
            return await Task.Run(() =>
            {
                return Flush();
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// The closed check and the reset both happen under the lock.
        /// </summary>
        public void Reset()
        {
            using (_communicationLock.Lock())
            {
                ThrowIfConnectionIsClosed();
                _sdkProgrammer.Reset(_devicePath);
            }
        }

        public async Task ResetAsync()
        {
            await Task.Run(() =>
            {
                Reset();
            }).ConfigureAwait(false);
        }
        
        public bool Write(byte[] data, ulong channel, int i2cAddress = 64)
        {
            using (_communicationLock.Lock())
            {
                return WriteInternal(data, channel, i2cAddress);
            }
        }

        public async Task<bool> WriteAsync(byte[] data, ulong channel, int i2cAddress = 64)
        {
            return await Task.Run(() =>
            {
                return Write(data, channel, i2cAddress);
            }).ConfigureAwait(false);
        }

        private async Task<bool> WriteInternalAsync(byte[] data, ulong channel, int i2cAddress = 64)
        {
            return await Task.Run(() =>
            {
                return WriteInternal(data, channel, i2cAddress);
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// The caller must hold the lock. It logs outgoing bytes as Left for channel 0 and Right
        /// for any other value. Channel and address are cast to byte, keeping only their low eight
        /// bits in an unchecked context, so 256 becomes 0. It returns the SDK write result.
        /// </summary>
        private bool WriteInternal(byte[] data, ulong channel, int i2cAddress = 64)
        {
            ThrowIfConnectionIsClosed();
            LoggingHelpers.DataToAid(_logger, data, channel == 0 ? Side.Left : Side.Right);
            return _sdkProtocol.I2CWrite(_loginToken, (byte)channel, (byte)i2cAddress, true, data);
        }

        public byte[] Read(int length, ulong channel, int i2cAddress = 64, bool allowLogging = true)
        {
            using (_communicationLock.Lock())
            {
                return ReadInternal(length, channel, i2cAddress, allowLogging);
            }
        }

        /// <summary>
        /// The cancellation token only stops the read if cancelled before the pool thread starts
        /// it.
        /// </summary>
        public async Task<byte[]> ReadAsync(int length, ulong channel, int i2cAddress = 64, bool allowLogging = true, CancellationToken cancellationToken = default(CancellationToken))
        {
            return await Task.Run(() =>
            {
                return Read(length, channel, i2cAddress, allowLogging);
            }, cancellationToken).ConfigureAwait(false);
        }

        private async Task<byte[]> ReadInternalAsync(int length, ulong channel, int i2cAddress = 64, bool allowLogging = true, CancellationToken cancellationToken = default(CancellationToken))
        {
            return await Task.Run(() =>
            {
                return ReadInternal(length, channel, i2cAddress, allowLogging);
            }, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// The caller must hold the lock. Length is cast to ushort. When allowLogging is false,
        /// logging of the received bytes is skipped; the response is returned exactly as the SDK
        /// gave it.
        /// </summary>
        private byte[] ReadInternal(int length, ulong channel, int i2cAddress = 64, bool allowLogging = true)
        {
            ThrowIfConnectionIsClosed();
            var response = _sdkProtocol.I2CRead(_loginToken, (byte)channel, (byte)i2cAddress, true, 250, (ushort)length);

            if (allowLogging)
            {
                LoggingHelpers.DataFromAid(_logger, response, channel == 0 ? Side.Left : Side.Right);
            }

            return response;
        }
    }
}
