/*
 * Manages the link from a ZenvaTec programmer to one hearing aid peripheral: connecting and
 * disconnecting, service and characteristic discovery, reads, writes and notification
 * subscriptions. A connect runs through ConnectImplementationAsync. It opens the link, reads the
 * MTU, moves the state to BatteryPowerPossible and hooks the peripheral state event, so a later
 * drop reaches HandleDeviceDisconnectAsync. Reads, writes and subscriptions resolve
 * characteristics through TryGetCharacteristicOnServiceAsync, which tries the characteristic cache
 * first, then TryGetServiceAsync and a targeted discovery. Each GATT read, write or notify change
 * is wrapped in the programmer's PairingLockAsync. Notifications from the two access point
 * characteristics are raised again as CharacteristicChanged.
 */
namespace PRINOZO.FCP.Programmers.BLE.ZenvaTec
{
	using Telriria.Programmer;
	using Telriria.Programmer.Core;
	using Telriria.Programmer.Events;
	using PRINOZO.Common.Extensions.System;
	using PRINOZO.FCP.ProgrammerSDK.BLE.Framework;
    using PRINOZO.FCP.Programmers.Connection;
    using PRINOZO.FCP.Programmers.Connection.Gatt;
    using PRINOZO.FCP.Programmers.Connection.SecurityManager;
    using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
    using System.Linq;
	using System.Threading.Tasks;

    /// <summary>
    /// BLE link to one hearing aid, layered over a ZenvaTec programmer connection. Services and
    /// characteristics are cached per connection and dropped by ClearCachedStateInformation, so
    /// every lookup after a reconnect goes back to the peripheral.
    /// </summary>
    public class ZenvaTecAidConnection : BLEAidConnection
    {
        /// <summary>
        /// The peripheral is looked up once, among those the programmer's PeripheralManager already
        /// knows, by converting each one's UUID to a device address and comparing it with address.
        /// isBonded only seeds the bond flag, which ModifyCharacteristicSubscriptionAsync may later
        /// raise to true.
        /// </summary>
        public ZenvaTecAidConnection(IInternalBleProgrammerConnection bleProgrammerConnection,
                                PRINOZO.Common.ComponentFramework.Data.DeviceAddress address,
                                bool isPublicDeviceAddress,
                                IBleConnectionParameters connectionSettings,
                                PRINOZO.Common.ComponentFramework.Data.Side side = PRINOZO.Common.ComponentFramework.Data.Side.Unknown,
                                bool isBonded = false)
                                : base(bleProgrammerConnection, address, isPublicDeviceAddress, connectionSettings, side)
            {
            if (bleProgrammerConnection is null)
            {
                throw new ArgumentNullException(nameof(bleProgrammerConnection));
            }

            // The base type accepts any IInternalBleProgrammerConnection, but everything here
            // needs the ZenvaTec one and its PeripheralManager, so any other kind is rejected
            // below instead of failing later with a null reference.
            _zenvaTecProgrammerConnection = bleProgrammerConnection as ZenvaTecProgrammerConnection;

            if (_zenvaTecProgrammerConnection is null || _zenvaTecProgrammerConnection.PeripheralManager is null)
            {
                throw new ArgumentException("ZenvaTecAidConnection requires an open ZenvaTec programmer connection.", nameof(bleProgrammerConnection));
            }

            _services = new ConcurrentDictionary<PRINOZO.FCP.Programmers.Connection.Gatt.Uuid, IBLEService>();

            _blePeripheral = _zenvaTecProgrammerConnection.PeripheralManager.RetrievePeripherals()
                                                                .FirstOrDefault(x => x.UUID.ToDeviceAddress().Equals(address));

            _bondExists = isBonded;
            // The identity is built from the matched peripheral's UUID, with the ZenvaTec
            // identifier version and the PerDeviceStatic type.
            DeviceIdentity = new BleDeviceIdentity(opaqueBleDeviceIdentifier: new OpaqueBleDeviceIdentifier(ZenvaTecProgrammerConnection.ZenvaTecOpaqueBleDeviceIdentifierVersion, _blePeripheral.UUID, OpaqueBleDeviceIdentifierType.PerDeviceStatic));
        }

        /// <summary>
        /// Raised only from Characteristic_OnCharacteristicValueChangedEvent, which is attached
        /// just to the two access point characteristics after a notification subscribe.
        /// </summary>
        public override event EventHandler<CharacteristicChangedEventArgs> CharacteristicChanged;

        /// <summary>
        /// Reads the protected field that SetConnectionState writes; no lock is taken.
        /// </summary>
        public override ConnectionState ConnectionState => ProtectedConnectionState;

        /// <summary>
        /// Encryption is reported from the bond flag alone, and EncryptAsync does nothing. A link
        /// therefore counts as encrypted exactly when a bond was passed in or was created by an
        /// access point subscription.
        /// </summary>
        public override bool IsEncrypted => BondExists;

        public override bool BondExists
        {
            get
            {
                lock (_lockBondExists)
                {
                    return _bondExists;
                }
            }
        }

        /// <summary>
        /// Holds 23 after ClearCachedStateInformation, until ConnectImplementationAsync stores the
        /// value read from the peripheral.
        /// </summary>
        public override int MaximumTransmissionUnit => _mtuInBytes;

        /// <summary>
        /// Takes the same disconnect path as ResetConnectionAsync and reports the local host as the
        /// side that ended the link.
        /// </summary>
        public override async Task DisconnectAsync()
        {
            BLELogging.LogMethodCall();

            await PerformDisconnectWorkAndCleanConnectionStateAsync(BluetoothErrorCode.ConnectionTerminatedByLocalHost).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns true only when the programmer is open, the peripheral is connected and
        /// TryGetServiceAsync finds the service, either from the cache or through a discovery
        /// filtered to this one UUID. A closed programmer is logged, while a disconnected
        /// peripheral returns false without a log.
        /// </summary>
        public override async Task<bool> DiscoverServiceAsync(Uuid uuidService)
        {
            if (uuidService is null)
            {
                throw new ArgumentNullException(nameof(uuidService));
            }

            if (_zenvaTecProgrammerConnection.IsPeripheralManagerInitializedAndPoweredOn)
            {
                if (BLEPeripheralConnected)
                {
                    var service = await TryGetServiceAsync(uuidService).ConfigureAwait(false);
                    return !(service is null);
                }
            }
            else
            {
                Log($"Attempt to discover service {uuidService} while programmer is not open");
            }

            return false;
        }

        /// <summary>
        /// The Closed and Testing states throw, and a programmer that is not open gives an empty
        /// list. Otherwise the full discovery runs only once per connection: later calls return the
        /// cached keys until ClearCachedStateInformation resets _serviceDiscoveryPerformed.
        /// </summary>
        public override async Task<IReadOnlyCollection<Uuid>> DiscoverServicesAsync(bool forceRefreshOfDiscoveredServices = false)
        {
            BLELogging.LogMethodCall();

            var discoveredServices = new List<Uuid>();

            if (ConnectionState is ConnectionState.Closed || ConnectionState is ConnectionState.Testing)
            {
                throw new BLEDeviceNotConnectedException(Log("Device is not connected"));
            }

            if (!_zenvaTecProgrammerConnection.IsPeripheralManagerInitializedAndPoweredOn)
            {
                Log("Attempt to discover services while programmer is not open");
                return discoveredServices;
            }

            if (_serviceDiscoveryPerformed)
            {
                return _services.Keys.ToList();
            }

            // The unfiltered discovery asks the peripheral for all of its services;
            // BLEPeripheral.Services then feeds the cache refresh below.
            await ZenvaTecUtilities.DiscoverPeripheralServicesAsync(BLEPeripheral).ConfigureAwait(false);

            _serviceDiscoveryPerformed = true;
            await UpdateCachedServicesAndCharacteristicsAsync(BLEPeripheral.Services).ConfigureAwait(false);
            return _services.Select(i => i.Key).AsReadOnlyCollection();
        }

        /// <summary>
        /// No separate encryption step is performed; IsEncrypted follows BondExists instead.
        /// </summary>
        public override Task EncryptAsync() => Task.CompletedTask;

        /// <summary>
        /// Both exchange overloads and GetCharacteristicPropertiesAsync throw NotSupportedException
        /// for every input; data moves only through ReadFromCharacteristicAsync and
        /// WriteToCharacteristicAsync.
        /// </summary>
        public override Task<byte[]> ExchangeHearingAidDataAsync(BLECharacteristic<byte[]> next,
                                                                        BLECharacteristic<byte[]> last,
                                                                        byte[] dataOut,
                                                                        bool expectResponse = true) => throw new NotSupportedException();

        public override Task<byte[]> ExchangeHearingAidDataAsync(BLECharacteristic<byte[]> characteristic, byte[] dataOut) => throw new NotSupportedException();

        public override Task<CharacteristicProperties?> GetCharacteristicPropertiesAsync(Uuid characteristicUuid, Uuid serviceUuid) => throw new NotSupportedException();

        /// <summary>
        /// The RSSI is rounded with Math.Round's default to-even rule, so -67.4 gives -67 and -66.5
        /// gives -66.
        /// </summary>
        public override Task<int> GetConnectionStrengthAsync() => Task.FromResult<int>((int)Math.Round((double)BLEPeripheral.RSSI));

        /// <summary>
        /// Returns the same fixed values on every call, without reading them from the link.
        /// UpdateConnectionParametersAsync does nothing, so these values never change.
        /// </summary>
        public override IBleConnectionParameters GetCurrentConnectionParameters() => new BleConnectionParameters(10.0, 3000, 0);

        /// <summary>
        /// Unlike the read and write paths, the connection is checked before the null guards, so
        /// null UUIDs on a disconnected device return false instead of throwing. A characteristic
        /// that is found is cached under the service UUID as passed in, so later reads and writes
        /// of it skip discovery.
        /// </summary>
        public override async Task<bool> IsCharacteristicAvailableOnServiceAsync(Uuid uuidOfCharacteristic, Uuid uuidOfService)
        {
            if (!BLEPeripheralConnected)
            {
                Log($"Attempt to find characteristic {uuidOfCharacteristic} on service {uuidOfService} while device is disconnected");
                return false;
            }

            uuidOfCharacteristic.ThrowIfNull(nameof(uuidOfCharacteristic));
            uuidOfService.ThrowIfNull(nameof(uuidOfService));

            var service = await TryGetServiceAsync(uuidOfService).ConfigureAwait(false);
            if (!(service is null))
            {
                var telririaCharacteristicUUID = uuidOfCharacteristic.ToTelririaUUID();
                // Discovery is filtered to this one characteristic, but the search below looks
                // through every characteristic the service now holds, including ones found
                // earlier.
                await ZenvaTecUtilities.DiscoverServiceCharacteristicsAsync(service, new UUID[] { telririaCharacteristicUUID }).ConfigureAwait(false);

                var characteristic = service.Characteristics.FirstOrDefault(i => i.ID == telririaCharacteristicUUID);
                if (!(characteristic is null))
                {
                    // TryAdd keeps any existing entry for the same key and does not replace it.
                    _characteristicCache.TryAdd((uuidOfService, uuidOfCharacteristic), characteristic);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Null UUIDs throw before the connection check. When the service or the characteristic is
        /// absent, the method throws BLEDeviceCommunicationException at the end instead of
        /// returning null.
        /// </summary>
        public override async Task<byte[]> ReadFromCharacteristicAsync(Uuid serviceUuid, Uuid characteristicUuid)
        {
            serviceUuid.ThrowIfNull(nameof(serviceUuid));
            characteristicUuid.ThrowIfNull(nameof(characteristicUuid));

            if (!BLEPeripheralConnected)
            {
                throw new BLEDeviceNotConnectedException(Log($"Device is not connected for characteristic read {characteristicUuid}"));
            }

            var characteristic = await TryGetCharacteristicOnServiceAsync(serviceUuid, characteristicUuid).ConfigureAwait(false);
            if (!(characteristic is null))
            {
                byte[] readBytes;
                try
                {
                    // The pairing lock is held only for the read itself; the log line runs after
                    // it is released.
                    using (await _zenvaTecProgrammerConnection.PairingLockAsync().ConfigureAwait(false))
                    {
                        readBytes = await ZenvaTecUtilities.ReadCharacteristicValueAsync(characteristic).ConfigureAwait(false);
                    }
                    Log($"{characteristicUuid} (data={readBytes.ToHexString(" ")})");
                }
                catch (Exception ex)
                {
                    // The inner exception is not attached, only its text in the message. The
                    // Telriria-specific catch in WriteToCharacteristicAsync is the only place that
                    // keeps the original as inner.
                    throw new BLEDeviceCommunicationException(Log($"Exception during characteristic read from {characteristicUuid}({ex})"));
                }

                return readBytes;
            }

            throw new BLEDeviceCommunicationException(Log($"Cannot find characteristic {characteristicUuid}"));
        }

        /// <summary>
        /// Does nothing when the peripheral is not connected. Otherwise it runs the full disconnect
        /// and then ConnectImplementationAsync. A failed reconnect is cleaned up by
        /// DisconnectDueToErrorDuringConnectAsync, which leaves the state Closed, before the
        /// exception is rethrown.
        /// </summary>
        public override async Task ResetConnectionAsync()
        {
            BLELogging.LogMethodCall();

            if (BLEPeripheralConnected)
            {
                await PerformDisconnectWorkAndCleanConnectionStateAsync(BluetoothErrorCode.ConnectionTerminatedByLocalHost).ConfigureAwait(false);

                try
                {
                    await ConnectImplementationAsync().ConfigureAwait(false);
                }
                catch
                {
                    await DisconnectDueToErrorDuringConnectAsync().ConfigureAwait(false);
                    throw;
                }
            }
        }

        /// <summary>
        /// Requested parameters are accepted and dropped; GetCurrentConnectionParameters keeps
        /// reporting its fixed values.
        /// </summary>
        public override Task UpdateConnectionParametersAsync(IBleConnectionParameters connectionSettings) => Task.CompletedTask;

        /// <summary>
        /// Checks run in this order: null arguments throw, an empty payload returns without a
        /// write, scatternet enable writes are skipped, and only then does a disconnected device
        /// throw. The empty and scatternet cases therefore return normally even when the device is
        /// not connected.
        /// </summary>
        public override async Task WriteToCharacteristicAsync(Uuid serviceUuid,
                                                                Uuid characteristicUuid,
                                                                byte[] data,
                                                                bool writeWithResponse = false)
            {
            serviceUuid.ThrowIfNull(nameof(serviceUuid));
            characteristicUuid.ThrowIfNull(nameof(characteristicUuid));

            if ((data ?? throw new ArgumentNullException(nameof(data))).Length < 1)
            {
                return;
            }

            // Both scatternet characteristics are matched by UUID alone, whatever serviceUuid is
            // given.
            if (characteristicUuid == ZenrovioBleUuids.ScatternetEnableCharacteristicUuid ||
                    characteristicUuid == ZenrovioBleUuids.EnhancedScatternetEnableCharacteristicUuid)
            {
                Log("Attempt to enable/disable scatternet ignored for A1P.");
                return;
            }

            if (!BLEPeripheralConnected)
            {
                throw new BLEDeviceNotConnectedException(Log($"Device is not connected for write to characteristic {characteristicUuid}"));
            }

            var characteristic = await TryGetCharacteristicOnServiceAsync(serviceUuid, characteristicUuid).ConfigureAwait(false);
            if (characteristic is null)
            {
                throw new BLEDeviceCommunicationException(Log($"Cannot find characteristic {characteristicUuid}"));
            }

            try
            {
                // The payload is logged before the lock is taken, so it appears in the log even
                // when the write then fails.
                Log($"{characteristicUuid} (data={data.ToHexString(" ")})");
                using (await _zenvaTecProgrammerConnection.PairingLockAsync().ConfigureAwait(false))
                {
                    // A write with response goes through the ZenvaTec utility, while a write
                    // without response calls WriteValue on the characteristic directly.
                    if (writeWithResponse)
                    {
                        await ZenvaTecUtilities.WriteCharacteristicValueWithResponseAsync(characteristic, data).ConfigureAwait(false);
                    }
                    else
                    {
                        await characteristic.WriteValue(data, false, false).ConfigureAwait(false);
                    }
                }
            }
            catch (TelririaProgrammerBluetoothException telririaProgrammerBluetoothException)
            {
                var message = $"{nameof(TelririaProgrammerBluetoothException)} " +
                               $"({nameof(telririaProgrammerBluetoothException.Error)}={telririaProgrammerBluetoothException.Error}) " +
                               $"({nameof(telririaProgrammerBluetoothException.InternalErrorCode)}={telririaProgrammerBluetoothException.InternalErrorCode}) " +
                               $"({nameof(telririaProgrammerBluetoothException.InternalErrorMessage)}={telririaProgrammerBluetoothException.InternalErrorMessage}";

                throw new BLEDeviceCommunicationException(Log(message), telririaProgrammerBluetoothException);
            }
            catch (Exception ex)
            {
                throw new BLEDeviceCommunicationException(Log($"Exception during characteristic write (uuid={characteristicUuid}) (data={data.ToHexString(" ")}) (exception={ex})"));
            }
        }


        /// <summary>
        /// In the Testing state no connection is made and the call returns normally. A programmer
        /// that is not open is only logged, and the attempt goes ahead. When
        /// ConnectImplementationAsync fails, DisconnectDueToErrorDuringConnectAsync runs before the
        /// exception is rethrown, so the caller sees the exception with the state already Closed
        /// and the caches cleared.
        /// </summary>
        protected override async Task ConnectToBleDeviceImplementationAsync(double connectionInterval, int supervisionTimeout, int latency = 0)
        {
            Log($"Attempting connection (connection interval={connectionInterval}; supervision timeout={supervisionTimeout}; latency={latency})");

            if (!_zenvaTecProgrammerConnection.IsPeripheralManagerInitializedAndPoweredOn)
            {
                Log("Connection attempt while programmer is not open");
            }

            if (ProtectedConnectionState is ConnectionState.Testing)
            {
                return;
            }

            try
            {
                await ConnectImplementationAsync().ConfigureAwait(false);
            }
            catch
            {
                await DisconnectDueToErrorDuringConnectAsync().ConfigureAwait(false);
                throw;
            }
        }

        /// <summary>
        /// Indication subscriptions return at once with no change. For notifications, the
        /// characteristic is resolved first, and then its notify state is set under the pairing
        /// lock.
        /// </summary>
        protected override async Task ModifyCharacteristicSubscriptionAsync(Uuid serviceUuid, Uuid characteristicUuid, bool isIndicationSubscription, bool subscribe)
        {
            if (isIndicationSubscription)
            {
                return;
            }

            // The subscribe argument decides whether notifications are turned on or off.
            try
            {
                var characteristic = await RetrieveCharacteristicForSubscriptionAsync(serviceUuid, characteristicUuid).ConfigureAwait(false);

                bool isPiccoloAccessPointCharacteristic = characteristicUuid.Equals(ZenrovioBleUuids.PiccoloAccessPoint1CharacteristicUuid) || characteristicUuid.Equals(ZenrovioBleUuids.PiccoloAccessPoint4CharacteristicUuid);
                // A pairing prompt is expected only for an access point characteristic while no
                // bond is known. In that case the pairing lock is told so and the notify call gets
                // a 30 second timeout; otherwise the timeout passed is null.
                bool isPairingPromptExpected = isPiccoloAccessPointCharacteristic && !BondExists;

                Log($"Setting IsNotifying to {subscribe} for characteristic {characteristicUuid} ({Address}; {nameof(isPairingPromptExpected)} = {isPairingPromptExpected})");

                using (await _zenvaTecProgrammerConnection.PairingLockAsync(default, isPairingPromptExpected).ConfigureAwait(false))
                {
                    await ZenvaTecUtilities.SetCharacteristicNotificationStateAsync(characteristic,
                                                                            subscribe,
                                                                            isPairingPromptExpected ? TimeSpan.FromSeconds(30) : null).ConfigureAwait(false);
                }

                if (isPiccoloAccessPointCharacteristic)
                {
                    // The bond flag is set once a prompted call returns without throwing. This
                    // holds for unsubscribe as well as subscribe, since subscribe is not checked
                    // here.
                    if (isPairingPromptExpected)
                    {
                        Log($"Updating {nameof(BondExists)} to true");

                        lock (_lockBondExists)
                        {
                            _bondExists = true;
                        }
                    }

                    // Value changes are forwarded only for the two access point characteristics.
                    // The handler is attached at most once per characteristic and removed again on
                    // unsubscribe.
                    if (subscribe)
                    {
                        // A false result from TryAdd means the handler is already attached, so a
                        // repeated subscribe adds no second handler and each notification is
                        // raised once.
                        if (_subscribedCharacteristics.TryAdd(characteristic, 0))
                        {
                            characteristic.OnCharacteristicValueChangedEvent += Characteristic_OnCharacteristicValueChangedEvent;
                        }
                    }
                    else if (_subscribedCharacteristics.TryRemove(characteristic, out _))
                    {
                        characteristic.OnCharacteristicValueChangedEvent -= Characteristic_OnCharacteristicValueChangedEvent;
                    }
                }

                Log($"{nameof(ModifyCharacteristicSubscriptionAsync)} {characteristicUuid} ({Address})");
            }
            catch (Exception ex)
            {
                throw new BLEDeviceCommunicationException(Log($"Exception when subscribing to notifications on characteristic {characteristicUuid} ({Address}; {nameof(ex)} - {ex})"));
            }
        }

        /// <summary>
        /// Reads the peripheral's own IsConnected flag, not ConnectionState.
        /// </summary>
        public override bool IsConnected() => BLEPeripheralConnected;

        /// <summary>
        /// Nothing is done when the peripheral is not connected. Only
        /// TelririaProgrammerBluetoothException is caught; any other exception from Disconnect
        /// reaches the caller.
        /// </summary>
        protected override async Task DisconnectBleDeviceAsync()
        {
            if (BLEPeripheralConnected)
            {
                try
                {
                    await BLEPeripheral.Disconnect().ConfigureAwait(false);
                }
                catch (TelririaProgrammerBluetoothException ex)
                {
                    // Errors of type UnknownInternalError during disconnect are swallowed without
                    // logging. All other Telriria errors are logged but not rethrown.
                    if (ex.Error != BLEErrorType.UnknownInternalError)
                    {
                        Log($"{DeviceAddress}: Caught exception during disconnect ({ex.Message})");
                    }
                }
            }
        }

        /// <summary>
        /// Restores the starting values of a 27 byte link-layer payload and a 23 byte MTU, which
        /// ConnectImplementationAsync replaces after it reads the MTU. It also lets the next
        /// DiscoverServicesAsync run a full discovery again.
        /// </summary>
        protected override void ClearCachedStateInformation()
        {
            _maxLinkLayerPayloadByteCount = 27;
            _serviceDiscoveryPerformed = false;
            _mtuInBytes = 23;
            _services.Clear();
            _characteristicCache.Clear();
        }

        /// <summary>
        /// No lock or event is involved; ConnectionState reads the field straight back.
        /// </summary>
        protected override void SetConnectionState(ConnectionState newState) => ProtectedConnectionState = newState;

        /// <summary>
        /// Guards only the _blePeripheral reference inside the BLEPeripheral accessors and is never
        /// held across an await.
        /// </summary>
        private readonly object _deviceConnectionInstanceLock = new();

        internal IBLEPeripheral BLEPeripheral
        {
            get
            {
                lock (_deviceConnectionInstanceLock)
                {
                    return _blePeripheral;
                }
            }

            private set
            {
                lock (_deviceConnectionInstanceLock)
                {
                    _blePeripheral = value;
                }
            }
        }

        /// <summary>
        /// False when no peripheral is set, so a missing peripheral counts as disconnected instead
        /// of throwing.
        /// </summary>
        private bool BLEPeripheralConnected => BLEPeripheral?.IsConnected ?? false;

        // Services discovered for the peripheral. May span multiple discovery attempts.
        private readonly ConcurrentDictionary<Uuid, IBLEService> _services;

        // Characteristic cache. Keyed on service uuid, characteristic uuid.
        private readonly ConcurrentDictionary<(Uuid serviceUuid, Uuid characteristicUuid), IBLECharacteristic> _characteristicCache = new();

        // Characteristics that currently have the value changed handler attached.
        private readonly ConcurrentDictionary<IBLECharacteristic, byte> _subscribedCharacteristics = new();

        //Unique instance for ZenvaTec Programmer
        private readonly ZenvaTecProgrammerConnection _zenvaTecProgrammerConnection;

        // MTU negotiated with peripheral
        private int _mtuInBytes;

        // Whether or not services have been discovered on the peripheral.
        private bool _serviceDiscoveryPerformed;

        /// <summary>
        /// Set by the constructor from the PeripheralManager match and read through BLEPeripheral
        /// under _deviceConnectionInstanceLock.
        /// </summary>
        private IBLEPeripheral _blePeripheral;

        /// <summary>
        /// Starts as Closed. SetConnectionState writes it, and ConnectImplementationAsync moves it
        /// to BatteryPowerPossible once the MTU has been read.
        /// </summary>
        protected ConnectionState ProtectedConnectionState = ConnectionState.Closed;

        /// <summary>
        /// Seeded from the constructor's isBonded. Within this class it is only ever raised to
        /// true, by a prompted access point subscription.
        /// </summary>
        private bool _bondExists;
        /// <summary>
        /// Guards _bondExists for the BondExists getter and for the update in
        /// ModifyCharacteristicSubscriptionAsync.
        /// </summary>
        private object _lockBondExists = new();

        #region Event Handlers

        /// <summary>
        /// Logs the new state and the error details on every change, but acts only on Disconnected.
        /// That case goes to HandleDeviceDisconnectAsync with ConnectionTerminatedByLocalHost as
        /// the code.
        /// </summary>
        private async void BLEPeripheral_OnPeripheralStateChangedEventAsync(object sender, BLEPeripheralErrorEventArgs e)
        {
            Log($"New State: {BLEPeripheral.State}");
            Log("Error (if applicable): " + $"({nameof(e.Error)} = {e.Error}) " + $"({nameof(e.InternalErrorCode)} = {e.InternalErrorCode}) " + $"({nameof(e.InternalErrorMessage)} = {e.InternalErrorMessage})");

            if (BLEPeripheral.State == BLEPeripheralState.Disconnected)
            {
                await HandleDeviceDisconnectAsync(BluetoothErrorCode.ConnectionTerminatedByLocalHost).ConfigureAwait(false);
            }
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Throws InvalidOperationException when the peripheral is already connected. Otherwise,
        /// under the connect lock, it connects, hooks the state event, reads the MTU, moves to
        /// BatteryPowerPossible, raises the payload count to 248 and checks that the link is still
        /// up. The finally block asks WasDisconnectEventRaisedDuringConnectionAsync even when a
        /// step threw. On success, a disconnect seen during the attempt becomes a
        /// BLEDeviceNotConnectedException.
        /// </summary>
        private async Task ConnectImplementationAsync()
        {
            BLELogging.LogMethodCall();

            if (BLEPeripheralConnected == false)
            {
                bool wasDisconnectEventRaisedDuringConnection;

                try
                {
                    using (await AcquireConnectLockForConnectionAttemptAsync().ConfigureAwait(false))
                    {
                        try
                        {
                            await _zenvaTecProgrammerConnection.ConnectToBleDeviceAsync(BLEPeripheral).ConfigureAwait(false);
                            // The handler is attached after every successful connect, with any
                            // earlier attachment removed first, so each disconnect is handled once.
                            BLEPeripheral.OnPeripheralStateChangedEvent -= BLEPeripheral_OnPeripheralStateChangedEventAsync;
                            BLEPeripheral.OnPeripheralStateChangedEvent += BLEPeripheral_OnPeripheralStateChangedEventAsync;
                        }
                        catch (Exception ex)
                        {
                            Log($"Exception during connection attempt ({ex})");
                            throw;
                        }

                        try
                        {
                            var mtu = await BLEPeripheral.ReadMTU(true).ConfigureAwait(false);
                            _mtuInBytes = mtu;
                            Log($"Negotiated MTU {_mtuInBytes}");
                            
                            // The state changes only after the MTU read succeeds. If the read
                            // throws, the state stays as it was and the caller's cleanup sets
                            // Closed.
                            SetConnectionState(ConnectionState.BatteryPowerPossible);
                            
                            _maxLinkLayerPayloadByteCount = 248;
                        }
                        catch (Exception ex)
                        {
                            Log($"Exception reading the device MTU ({ex})");
                            throw;
                        }

                        // The check is repeated because a successful MTU read does not by itself
                        // show the peripheral is still connected. Checking here catches a drop
                        // before the connect lock is released.
                        if (!BLEPeripheralConnected)
                        {
                            throw new BLEDeviceNotConnectedException(Log("Device not connected after MTU negotiation"));
                        }
                    }
                }
                finally
                {
                    wasDisconnectEventRaisedDuringConnection = await WasDisconnectEventRaisedDuringConnectionAsync().ConfigureAwait(false);
                }

                if (wasDisconnectEventRaisedDuringConnection)
                {
                    throw new BLEDeviceNotConnectedException(Log("Device disconnected during or shortly after the connection attempt"));
                }

                Log("Initial connection successful.");
            }
            else
            {
                throw new InvalidOperationException(Log("Device already has a connection open to it"));
            }
        }

        /// <summary>
        /// Errors from cancel and disconnect are logged and swallowed, so the caller sees the
        /// original connect failure. The finally block always sets Closed and clears cached state,
        /// even when no peripheral is set.
        /// </summary>
        private async Task DisconnectDueToErrorDuringConnectAsync()
        {
            Log("Attempting internal disconnect because of problems during connection.");
            try
            {
                if (BLEPeripheral != null)
                {
                    await BLEPeripheral.CancelConnection().ConfigureAwait(false);
                    await BLEPeripheral.Disconnect().ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                Log($"Caught exception attempting to disconnect ({ex})");
            }
            finally
            {
                SetConnectionState(ConnectionState.Closed);
                ClearCachedStateInformation();
            }
        }

        /// <summary>
        /// Returns null when the device is disconnected, when discovery throws (the error is
        /// logged) or when the service is absent. A newly found service is cached and then has all
        /// its characteristics discovered. Exceptions from that second discovery are not caught
        /// here.
        /// </summary>
        private async Task<IBLEService> TryGetServiceAsync(Uuid uuid)
        {
            IBLEService service = null;

            if (!BLEPeripheralConnected)
            {
                Log($"Attempt to get service {uuid} while device is disconnected.");
                return null;
            }

            if (_services.ContainsKey(uuid))
            {
                Log($"Service {uuid} was cached previously. Returning cached version.");
                service = _services[uuid];
                return service;
            }
            else
            {
                var telririaUUID = uuid.ToTelririaUUID();

                try
                {
                    await ZenvaTecUtilities.DiscoverPeripheralServicesAsync(BLEPeripheral, new UUID[] { telririaUUID }).ConfigureAwait(false);
                    service = BLEPeripheral.Services.FirstOrDefault(s => s.ID == telririaUUID);
                }
                catch (Exception ex)
                {
                    Log($"Exception during discovery of service {uuid} ({ex})");
                }

                if (service != null)
                {
                    Log($"Service {uuid} found. Adding to the cache.");
                    _services.TryAdd(uuid, service);

                    await ZenvaTecUtilities.DiscoverServiceCharacteristicsAsync(service).ConfigureAwait(false);

                    if (uuid == ZenrovioBleUuids.HearingDeviceDiscoveryService ||
                        uuid == ZenrovioBleUuids.PiccoloServiceUuid)
                    {
                        for (int i = 0; i < service.Characteristics.Count(); i++)
                        {
                            IBLECharacteristic characteristic = service.Characteristics.ToArray()[i];
                            _characteristicCache.TryAdd((uuid, characteristic.ID.ToDORMEREX2Uuid()), characteristic);
                        }
                    }

                    return service;
                }
                else
                {
                    Log($"Service {uuid} was NOT found");
                }
            }

            return null;
        }

        /// <summary>
        /// Returns null when the service cannot be found or has no characteristic with that ID, and
        /// each caller turns null into its own exception. A cache hit runs no discovery and no
        /// connection check.
        /// </summary>
        private async Task<IBLECharacteristic> TryGetCharacteristicOnServiceAsync(Uuid serviceUuid, Uuid characteristicUuid)
        {
            if (_characteristicCache.TryGetValue((serviceUuid, characteristicUuid), out var characteristic))
            {
                return characteristic;
            }
            else
            {
                var service = await TryGetServiceAsync(serviceUuid).ConfigureAwait(false);
                if (service != null)
                {
                    var telririaUUID = characteristicUuid.ToTelririaUUID();
                    await ZenvaTecUtilities.DiscoverServiceCharacteristicsAsync(service, new UUID[] { telririaUUID }).ConfigureAwait(false);

                    foreach (IBLECharacteristic aChar in service.Characteristics)
                    {
                        if (aChar.ID == telririaUUID)
                        {
                            characteristic = aChar;
                            // The key uses the service's own ID converted back with ToDORMEREX2Uuid,
                            // not the serviceUuid passed in. The next lookup hits the cache only
                            // if that round trip gives back an equal value.
                            _characteristicCache.TryAdd((service.ID.ToDORMEREX2Uuid(), characteristicUuid), characteristic);
                            return characteristic;
                        }
                    }
                }
            }

            return characteristic;
        }

        /// <summary>
        /// The characteristic cache is emptied first, so after a full discovery only the two listed
        /// services are filled in again; every other characteristic is found again on first use.
        /// Each service found replaces or adds its entry and has all its characteristics
        /// discovered.
        /// </summary>
        private async Task UpdateCachedServicesAndCharacteristicsAsync(IEnumerable<IBLEService> serviceCollection)
        {
            _characteristicCache.Clear();
            foreach (var service in serviceCollection)
            {
                var uuid = service.ID.ToDORMEREX2Uuid();

                if (_services.TryGetValue(uuid, out var existingService))
                {
                    Log($"Service {uuid} has been previously discovered, replacing in cache.");
                    // TryUpdate replaces the entry only if it still equals existingService. If
                    // another thread changed it in the meantime, that newer entry stays.
                    _services.TryUpdate(uuid, newValue: service, comparisonValue: existingService);
                }
                else
                {
                    _services.TryAdd(uuid, service);
                }

                await ZenvaTecUtilities.DiscoverServiceCharacteristicsAsync(service).ConfigureAwait(false);

                if (uuid == ZenrovioBleUuids.HearingDeviceDiscoveryService ||
                    uuid == ZenrovioBleUuids.PiccoloServiceUuid)
                {
                    for (int i = 0; i < service.Characteristics.Count(); i++)
                    {
                        IBLECharacteristic characteristic = service.Characteristics.ToArray()[i];
                        _characteristicCache.TryAdd((uuid, characteristic.ID.ToDORMEREX2Uuid()), characteristic);
                    }
                }
            }
        }

        /// <summary>
        /// Turns the not-connected and not-found cases into exceptions, which
        /// ModifyCharacteristicSubscriptionAsync then wraps again.
        /// </summary>
        private async Task<IBLECharacteristic> RetrieveCharacteristicForSubscriptionAsync(Uuid serviceUuid, Uuid characteristicUuid)
        {
            serviceUuid.ThrowIfNull(nameof(serviceUuid));
            characteristicUuid.ThrowIfNull(nameof(characteristicUuid));

            if (!BLEPeripheralConnected)
            {
                throw new BLEDeviceNotConnectedException(Log("Device is not connected"));
            }

            var characteristic = await TryGetCharacteristicOnServiceAsync(serviceUuid, characteristicUuid).ConfigureAwait(false);
            if (characteristic is null)
            {
                throw new BLEDeviceCommunicationException(Log($"Cannot find characteristic {characteristicUuid}"));
            }

            return characteristic;
        }

        /// <summary>
        /// The sender is cast to the concrete Telriria BLECharacteristic to read Value and the
        /// owning Service. The reported service UUID therefore comes from the characteristic
        /// itself, not from the UUID used when subscribing.
        /// </summary>
        private void Characteristic_OnCharacteristicValueChangedEvent(object sender, BLECharacteristicValueChangedEventArgs e)
        {
            var characteristic = (Telriria.Programmer.BLECharacteristic)sender;

            // Value is read when the handler runs, and the same array is both logged and passed
            // on.
            var value = characteristic.Value;
            var characteristicUuid = characteristic.ID.ToDORMEREX2Uuid();
            var serviceUuid = characteristic.Service.ID.ToDORMEREX2Uuid();

            Log($"{characteristicUuid} (data={value.ToHexString(" ")})");

            CharacteristicChanged?.Invoke(this, new CharacteristicChangedEventArgs(serviceUuid, characteristicUuid, value, true));
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Base disposal runs first, then the handlers are detached. The peripheral state handler
        /// is removed only if a peripheral is set.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // The state handler and all characteristic value changed handlers are detached.
            foreach (var subscribedCharacteristic in _subscribedCharacteristics.Keys)
            {
                subscribedCharacteristic.OnCharacteristicValueChangedEvent -= Characteristic_OnCharacteristicValueChangedEvent;
            }
            _subscribedCharacteristics.Clear();

            if (BLEPeripheral != null)
            {
                BLEPeripheral.OnPeripheralStateChangedEvent -= BLEPeripheral_OnPeripheralStateChangedEventAsync;
            }
        }

        #endregion
    }
}
