/*
 * Wraps an IRemoteDeviceConnection as a wireless ProFit connection that reports itself connected
 * whenever it is not closed and reports no signal strength. Protocol creation and the
 * reinitialization triggered by the remote link's ConnectionEstablished event share one async
 * lock, so the two never run at the same time. The event handler does nothing until a protocol
 * exists; after that it reruns the initiation commands and marks the connection open again. The
 * subscription made in the constructor is removed in ClearConnectionReferences.
 */
using ProFit.Framework.Components;
using ProFit.RemoteProgramming;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers.BLE.Remote.Device;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Programmers.Connection.Gatt;
using PRINOZO.FCP.Protocols;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using Nito.AsyncEx;
using System;
using System.Threading.Tasks;

namespace ProFit.Framework.Communications.Connection
{
    public class ProFitRemoteDeviceConnection : ProFitWirelessDeviceConnectionBase
    {
        private readonly IRemoteDeviceConnection _remoteDeviceConnection;
        private readonly IBasicLog _logger;
        /// <summary>
        /// Serializes CreateProtocolAsync and the ConnectionEstablished handler against each other.
        /// </summary>
        private readonly AsyncLock _lockCreateProtocolAsync = new AsyncLock();


        public ProFitRemoteDeviceConnection(IRemoteDeviceConnection remoteDeviceConnection, IFirmwareProtocolFactory firmwareProtocolFactoryOverride = null, IGattCharacteristicFactory gattCharacteristicFactoryOverride = null) : base(remoteDeviceConnection, true, false, false, firmwareProtocolFactoryOverride, gattCharacteristicFactoryOverride)
        {
            _remoteDeviceConnection = remoteDeviceConnection;

            // The subscription is made before any protocol exists, which is why the handler checks
            // for a null protocol.
            _remoteDeviceConnection.ConnectionEstablished += RemoteDeviceConnectionConnectionEstablishedEventHandler;
            _logger = BasicLogManager.GetLogger(nameof(ProFitRemoteDeviceConnection));
        }

        protected override Uuid PiccoloAccessPointGattCharacteristic => ZenrovioBleUuids.PiccoloAccessPoint3CharacteristicUuid;

        public override Task<bool> IsVerifiedConnectedAsync()
        {
            // Reports only the local closed flag; no command is sent to the device to confirm the
            // link.
            return Task.FromResult(!IsClosed);
        }

        /// <summary>
        /// NaN means no measured value, and every numeric comparison against it returns false.
        /// </summary>
        public override double SignalStrength => double.NaN;

        /// <summary>
        /// Sends three commands in one batch, in this order: set the IMU control flags with the
        /// interrupt-enabled mask and value 0, refresh the IMU auto-sleep timeout, and reset the
        /// LPI cookie. The exceptions flag is not used here.
        /// </summary>
        protected override async Task ExecuteBatchedProtocolCommandsAsync(IPiccoloCommandProcessor commandProcessor, bool getExceptionsFromWirelessAid)
        {
            var services = Protocol.AsPiccoloProtocol().Services.Programming;

            var turnOffPacingCommand = services.Device.InertialMeasurementUnit.SetControlFlagsV1.CreateCommand(true, ImuSetControlFlagsV1ControlFlags.InterruptEnabledBitMask, 0);

            var autoSleepCommand = services.Device.InertialMeasurementUnit.RefreshAutoSleepTimeoutV1.CreateCommand();

            var resetCookieCommand = services.Lpi.ResetCookieV1.CreateCommand();

            await commandProcessor.ExecuteCommandsAsync(turnOffPacingCommand, autoSleepCommand, resetCookieCommand)
                                  .ConfigureAwait(false);
        }

        protected override void ClearConnectionReferences()
        {
            // Removes the constructor's subscription so later ConnectionEstablished events no
            // longer reach this instance.
            _remoteDeviceConnection.ConnectionEstablished -= RemoteDeviceConnectionConnectionEstablishedEventHandler;
        }

        /// <summary>
        /// The argument is ignored and false is always passed on, so remote connections never fetch
        /// exceptions from the aid.
        /// </summary>
        public override async Task CreateProtocolAsync(bool getExceptionsFromWirelessAid)
        {
            _logger.Debug(FormattableString.Invariant($"{nameof(CreateProtocolAsync)} ({Side}) aquiring create protocol lock."));
            using (await _lockCreateProtocolAsync.LockAsync())
            {
                _logger.Debug(FormattableString.Invariant($"{nameof(CreateProtocolAsync)} ({Side}) executing."));
                await base.CreateProtocolAsync(false).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The whole body sits in try/catch because an exception escaping an async void handler
        /// cannot be observed by whoever raised the event.
        /// </summary>
        private async void RemoteDeviceConnectionConnectionEstablishedEventHandler(object sender, EventArgs e)
        {
            try
            {
                _logger.Debug(FormattableString.Invariant($"{nameof(RemoteDeviceConnectionConnectionEstablishedEventHandler)} ({Side}) aquiring create protocol lock."));
                using (await _lockCreateProtocolAsync.LockAsync())
                {
                    _logger.Debug(FormattableString.Invariant($"{nameof(RemoteDeviceConnectionConnectionEstablishedEventHandler)} ({Side}) executing."));
                    // Running through the constructor before the protocol has been created will return
                    _logger.Debug(FormattableString.Invariant($"{nameof(RemoteDeviceConnectionConnectionEstablishedEventHandler)} ({Side}) checking protocol."));
                    // If the event arrives while CreateProtocolAsync holds the lock, the handler
                    // waits, then finds the protocol set and reruns the initiation commands.
                    if (Protocol == null)
                    {
                        _logger.Debug(FormattableString.Invariant($"{nameof(RemoteDeviceConnectionConnectionEstablishedEventHandler)} ({Side}) {nameof(Protocol)} is null; returning."));
                        return;
                    }

                    _logger.Debug(FormattableString.Invariant($"{nameof(RemoteDeviceConnectionConnectionEstablishedEventHandler)} ({Side}) executing initiation commands."));
                    await ExecuteInitiationCommandsAsync(false).ConfigureAwait(false);
                }

                // The early return above skips these lines, so the connection is marked open and
                // restored only after the initiation commands succeed.
                IsClosed = false;
                OnConnectionRestored();
            }
            catch (Exception ex)
            {
                _logger.Error(FormattableString.Invariant($"{nameof(RemoteDeviceConnectionConnectionEstablishedEventHandler)} failed for {Side} side."), ex);
            }
        }
    }
}
