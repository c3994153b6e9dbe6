/*
 * Adapts a Bluetooth LE hearing-aid link to the shared wireless connection base class. It polls
 * the link's signal strength on a background loop, and uses a GATT characteristic to configure
 * scatternet. When a command batch starts, it sends a set of programming commands, and can also
 * collect uptime, boot count, exception logs and identity data. The device's identity resolving
 * key (IRK) comes from either the programmer's security manager or a Piccolo parameter read, and
 * the first one found is the one used. A single cancellation token source is shared by the signal
 * loop, disposal and disconnection handling; once it is cancelled, the loop cannot be restarted.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Programmers.Connection.Gatt;
using PRINOZO.FCP.Programmers.Connection.SecurityManager;
using PRINOZO.FCP.Protocols;
using PRINOZO.FCP.Programmers.BLE.WindowsBluetooth;
using PRINOZO.FCP.Programmers.NoahLinkWired;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using ProFit.Framework.Components;
using ProFit.Framework.Communications.TasksAndTaskRunner.Tasks;
using Nito.AsyncEx;
using PRINOZO.Common.ComponentFramework;

namespace ProFit.Framework.Communications.Connection
{
    /// <summary>
    /// Wraps a Bluetooth LE device connection and a programmer connection. The programmer supplies
    /// the bond store that newly learned identities are written to.
    /// </summary>
    public class ProFitBluetoothConnection : ProFitWirelessDeviceConnectionBase
    {
        /// <summary>
        /// Piccolo protocol versions below this have no identity parameters read, so the IRK and
        /// address are never requested from them.
        /// </summary>
        private static readonly System.Version _minimumProtocolVersionToReadTheIrk = System.Version.Parse("0.9.1.2");
        /// <summary>
        /// Cancelled on dispose and on disconnect and never replaced, so the signal loop runs at
        /// most until the first of those events.
        /// </summary>
        private readonly CancellationTokenSource _cancellationTokenSource;
        private TimeSpan _signalStrengthPingFrequency;
        /// <summary>
        /// Last value raised by the signal loop, as a fraction from 0 to 1, not 0 to 100.
        /// </summary>
        private double _signalStrength;
        private readonly IBleProgrammerConnection _bleProgrammerConnection;
        /// <summary>
        /// Chooses E2eEnabled rather than Disabled as the scatternet state when scatternet is
        /// turned off.
        /// </summary>
        private readonly bool _useBleE2eScatternetDisableIfSupported;
        public ProFitBluetoothConnection(
            IBleProgrammerConnection bleProgrammerConnection,
            IBleDeviceConnection bleDeviceConnection,
            bool reinitializeDeviceOnWirelessDisconnectionTimeout = true,
            bool exitProgrammingModeOnWirelessInactivityTimeout = false,
            IFirmwareProtocolFactory? firmwareProtocolFactoryOverride = null,
            IGattCharacteristicFactory? gattCharacteristicFactoryOverride = null,
            bool useBleE2eScatternetDisableIfSupported = false)

            : base(
                bleDeviceConnection, 
                reinitializeDeviceOnWirelessDisconnectionTimeout, 
                exitProgrammingModeOnWirelessInactivityTimeout, 
                true, 
                firmwareProtocolFactoryOverride,
                gattCharacteristicFactoryOverride)
        {
            // The programmer connection is required; only the device identity store is read from
            // it later.
            this._bleProgrammerConnection = bleProgrammerConnection.ThrowIfNull(nameof(bleProgrammerConnection));
            _useBleE2eScatternetDisableIfSupported = useBleE2eScatternetDisableIfSupported;

            // Only connections that carry security-manager data can supply an IRK before any
            // Piccolo commands run.
            var bluetoothConnection = bleDeviceConnection as IBleSecurityManagerDeviceConnection;
            if (bluetoothConnection is not null)
            {
                if (bluetoothConnection.DeviceIdentity?.IdentityResolvingKey is { } irk)
                {
                    // Seeding the IRK here makes the later Piccolo identity read unnecessary,
                    // because that read happens only while IdentityResolvingKey is null.
                    IdentityResolvingKey = bluetoothConnection.DeviceIdentity.IdentityResolvingKey;
                }
            }

            // The loop samples once every five seconds.
            this._signalStrengthPingFrequency = TimeSpan.FromMilliseconds(5000);
            this._cancellationTokenSource = new CancellationTokenSource();
        }

        public override double SignalStrength
        {
            get { return this._signalStrength; }
        }

        /// <summary>
        /// Starts the polling loop without awaiting it, and returns at once. Calling this after
        /// disposal or disconnection does nothing, because the token is already cancelled and the
        /// loop exits on its first check.
        /// </summary>
        public void StartSignalStrengthLoop()
        {
#pragma warning disable CS4014
            RunSignalStrengthCheckLoopAsync();
#pragma warning restore CS4014
        }

        /// <summary>
        /// Each pass converts the raw BLE strength, raises the change event only when the fraction
        /// differs from the last one, then waits. Cancelling during the wait is swallowed, and the
        /// while condition then ends the loop.
        /// </summary>
        private async Task RunSignalStrengthCheckLoopAsync()
        {
            while (!this._cancellationTokenSource.IsCancellationRequested)
            {
                var newVal = ConvertBLESignalStrengthToPercent(BleDeviceConnection.SignalStrength);

                if (newVal != this._signalStrength)
                {
                    _signalStrength = newVal;
                    this.OnSignalStrengthChanged(this._signalStrength);
                }

                // This second check avoids starting a delay that would only be cancelled straight
                // away.
                if (this._cancellationTokenSource.IsCancellationRequested)
                {
                    break;
                }

                try
                {
                    await Task.Delay(_signalStrengthPingFrequency, this._cancellationTokenSource.Token).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                }
            }
        }

        /// <summary>
        /// Maps a raw reading linearly onto 0 to 1 between the two bounds, and clamps readings
        /// outside them. For example, -80 gives (-80 + 91) / (-70 + 91) = 11 / 21 ≈ 0.52; -95 gives
        /// 0; -60 gives 1.
        /// </summary>
        public static double ConvertBLESignalStrengthToPercent(int bleSignalStrength, int minStrength = -91, int maxStrength = -70)
        {
            if (bleSignalStrength <= minStrength)
            {
                return 0;
            }
            if (bleSignalStrength >= maxStrength)
            {
                return 1;
            }
            return (double)(bleSignalStrength - minStrength) / (double)(maxStrength - minStrength);
        }

        protected override Uuid PiccoloAccessPointGattCharacteristic => ZenrovioBleUuids.PiccoloAccessPoint1CharacteristicUuid;

        /// <summary>
        /// Gets a value for whether this connection is open and expected to be able to execute commands.
        /// </summary>
        /// <returns></returns>
        public override Task<bool> IsVerifiedConnectedAsync()
        {
            if (IsClosed)
            {
                return Task.FromResult(false);
            }

            return BleDeviceConnection.TryReadPnPIdAsync();
        }

        protected override async Task ConfigureScatternetAsync()
        {
            // Does nothing unless scatternet is meant to be off.
            if (DisableScatternet)
            {
                IScatternetEnabledGattCharacteristic scatternetEnabledGattChar = await BleDeviceConnection.GetGattCharacteristicAsync<IScatternetEnabledGattCharacteristic>(GattCharacteristicFactoryOverride).ConfigureAwait(false);
                // For firmware not on the force list, E2eEnabled is chosen only if the option is
                // on and the characteristic lists that state as supported; otherwise Disabled is
                // written.
                if (!TaskSetScatternetState.ForceScatternetWithoutCheckingSupportedVersions(this.FirmwareVersion))
                {
                    ScatternetState desiredState = _useBleE2eScatternetDisableIfSupported && scatternetEnabledGattChar.SupportedStates.Contains(ScatternetState.E2eEnabled)
                        ? ScatternetState.E2eEnabled
                        : ScatternetState.Disabled;
                    await scatternetEnabledGattChar.SetScatternetStateAsync(desiredState).ConfigureAwait(false);
                }
                else
                {
                    // For firmware on the force list, the state is written without checking the
                    // characteristic's supported states.
                    ScatternetState desiredState = _useBleE2eScatternetDisableIfSupported
                        ? ScatternetState.E2eEnabled
                        : ScatternetState.Disabled;
                    await scatternetEnabledGattChar.WriteValueWithoutCheckingSupportedStatesAsTemporaryBugWorkaround(desiredState).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Runs the start-of-session command batch. It always asks the aid to keep its auto-sleep
        /// behaviour. When getExceptionsFromWirelessAid is true, it also reads diagnostics and
        /// identity data in the same batch, logs them, and stores the exception log and any new
        /// IRK.
        /// </summary>
        protected override async Task ExecuteBatchedProtocolCommandsAsync(IPiccoloCommandProcessor commandProcessor, bool getExceptionsFromWirelessAid)
        {
            var logger = Logger.Common().BindCategory();

            // A security-manager IRK is applied before any commands run, so a matching IRK read
            // later is ignored.
            if (this.InnerConnection.AsBleDeviceConnection()?.AsBleSecurityManagerDeviceConnection()?.DeviceIdentity is { } identity)
            {
                if (identity.IdentityResolvingKey is not null)
                {
                    this.UpdateBleIdentityInformationIfRequired(identity.IdentityResolvingKey);
                }
            }

            // Only the Windows Bluetooth connection type has its connection parameters updated
            // here, with a null argument.
            if (this.BleDeviceConnection is WindowsBluetoothAidConnection bleConnection)
            {
                await bleConnection.UpdateConnectionParametersAsync(null).ConfigureAwait(false);
            }

            var commands = this.Protocol.AsPiccoloProtocol().Services.Programming;
            var loggableExecutableCommands = new List<IPiccoloCommand>()
            {
                // Allow the aid to sleep based on inactivity. System services keep the aid from sleeping without movement while
                // the aid is initially powered on (but not awake), so if we don't set this flag the aid could sleep early.
                commands.Device.InertialMeasurementUnit.SetControlFlagsV1.CreateCommand(true, ImuSetControlFlagsV1ControlFlags.DisableAutoSleepReset),
                commands.Device.InertialMeasurementUnit.RefreshAutoSleepTimeoutV1.CreateCommand()
            };

            // Only the Telriria One connection resets the boot-count cookie.
            if (this is ProFitZenvaTecDeviceConnection)
            {
                var resetBootCountCommand = commands.Lpi.ResetCookieV1.CreateCommand();
                loggableExecutableCommands.Add(resetBootCountCommand);
            }

            // Without diagnostics, only the sleep commands and any cookie reset are sent.
            if (!getExceptionsFromWirelessAid)
            {
                await commandProcessor.ExecuteOptionalCommandsAsync(loggableExecutableCommands).ConfigureAwait(false);
            }
            else
            {
                // The boot count comes from the current-values record of the storage parameter.
                var sysGetUpTimeCommand = commands.Device.System.GetUpTimeV1.CreateCommand();
                var getBootCountByIdCommand = commands.Lpi.GetParameterById.CreateGetParameterByIdAsIntCommand(
                    (ushort)LpiParameters.StorageParameterBootCountId,
                    (ushort)StorageParameterRecordId.CurrentValues);
                IPiccoloCommand<IAfsReadExceptionLogV1BaseResponse> afsReadExceptionLogCommand = commands.Afs.ReadExceptionLogV1.CreateCommand(0, 0);
                IPiccoloCommand<IAfsReadExceptionTraceV1BaseResponse> afsReadExceptionTraceCommand = commands.Afs.ReadExceptionTraceV1.CreateCommand(0, 0);

                // For BEL: On BLE firmware 4.3 and up, we also want to read the fault log, both for exception information and to retrieve the PiccoloOS address.
                DateTimeOffset now = DateTimeOffset.Now;
                // These stay null when the IRK is already known or the protocol cannot read
                // identity parameters, so the identity update at the end is skipped.
                IPiccoloCommand<(bool success, byte[]? bytes)>? readIrkByIdCommand = null;
                IPiccoloCommand<(bool success, byte[]? bytes)>? readMacAddressByIdCommand = null;
                if (IdentityResolvingKey is null)
                {
                    var protocol = Protocol.AsPiccoloProtocol();
                    _ = TryGetReadIdentityParameterById(
                        protocol, 
                        LpiParameters.DeviceIdentityResolvingKeyId, 
                        out readIrkByIdCommand);
                    _ = TryGetReadIdentityParameterById(
                        protocol, 
                        LpiParameters.DeviceBleAddressId, 
                        out readMacAddressByIdCommand);
                }

                // The fault-log read is added only when the firmware supports it, so this command
                // may be null in the batch.
                IPiccoloCommand<IAfsReadBleFaultLogV1BaseResponse>? readBleFaultLogCommand = null;
                var readBleFaultLog = commands.Afs.ReadBleFaultLogV1;
                if (readBleFaultLog.IsSupported)
                {
                    readBleFaultLogCommand = readBleFaultLog.CreateCommand(0, 0);
                }

                // These information commands are grouped for debugging purposes.
                loggableExecutableCommands.AddRange(new IPiccoloCommand[] { sysGetUpTimeCommand, getBootCountByIdCommand, afsReadExceptionLogCommand, afsReadExceptionTraceCommand, readBleFaultLogCommand, readIrkByIdCommand, readMacAddressByIdCommand });
                // All commands go in one optional batch, so a command the aid fails does not stop
                // the others.
                IPiccoloExecutedCommandsResponses commandResults = await commandProcessor.ExecuteOptionalCommandsAsync(loggableExecutableCommands).ConfigureAwait(false);

                // Parse and log the exception and boot count information.
                TimeSpan upTime = commandResults.GetCommandResponse(sysGetUpTimeCommand);
                int bootCount = commandResults.GetCommandResponse(getBootCountByIdCommand);
                // The exception log and trace are read as required responses, and the fault log as
                // optional. Any decoding error is logged and leaves the result at default.
                TryGetCommandResponseOrSuppressError(commandResults, afsReadExceptionLogCommand, logger, false, nameof(IAfsReadExceptionLogV1BaseResponse), out var readExceptionLogV1BaseResponse);
                TryGetCommandResponseOrSuppressError(commandResults, afsReadExceptionTraceCommand, logger, false, nameof(IAfsReadExceptionTraceV1BaseResponse), out var readExceptionTraceV1BaseResponse);
                TryGetCommandResponseOrSuppressError(commandResults, readBleFaultLogCommand, logger, true, nameof(IAfsReadBleFaultLogV1BaseResponse), out var bleFaultLogBaseResponse);

                // Rounds to whole seconds for the log line; an uptime of 90.5 s is shown as 91.
                // The boot time is worked out from the single timestamp taken before the batch
                // ran.
                double secondsUp = Math.Round(upTime.TotalSeconds, MidpointRounding.AwayFromZero);
                logger.Info(FormattableString.Invariant($"Aid at {DeviceAddress}: Current boot count {bootCount}, booted {secondsUp} seconds ago at {now.Subtract(upTime)}."));

                // Either IHearingAidExceptionLog or the raw bytes from the BLE programmer are returned
                IHearingAidExceptionLog hearingAidExceptionLog = await Protocol.GetComponent<IHearingAidExceptionService>().ParseHearingAidExceptionLogAsync(readExceptionLogV1BaseResponse, bleFaultLogBaseResponse, now, bootCount, upTime, true, readExceptionTraceV1BaseResponse).ConfigureAwait(false);
                // The parsed log is kept even when it is empty, and cleared just below.
                HearingAidExceptionLog = hearingAidExceptionLog;
                // A log with no exception frames and no fault-log text is stored as null, so
                // consumers see nothing to report.
                if (HearingAidExceptionLog.ExceptionLog.Frames.Count == 0 && 
                    String.IsNullOrEmpty(HearingAidExceptionLog.BleFaultLogAsABase64String))
                {
                        HearingAidExceptionLog = null;
                }
                ProFitConnectionFactory.LogHearingAidExceptionsAsync(
                    $"aid at {this.DeviceAddress}",
                    HearingAidExceptionLog,
                    bleFaultLogBaseResponse,
                    logger);

                // Store the IRK, if not already set, for use with IRK-based bond lookups
                if (commandResults.TryGetCommandResponse(readIrkByIdCommand, out var bleIrkResponse)
                    && commandResults.TryGetCommandResponse(readMacAddressByIdCommand, out var bleAddressResponse)
                    && bleIrkResponse.success && bleAddressResponse.success 
                    && bleAddressResponse.bytes?.Length == 6
                    && bleIrkResponse.bytes?.Length == 16)
                {
                    // Both reads must succeed, with a 6-byte address and a 16-byte IRK. The IRK
                    // bytes are reversed before they are wrapped; the address bytes are passed
                    // unchanged.
                    UpdateBleIdentityInformationIfRequired(new IdentityResolvingKeyCollection(bleIrkResponse.bytes!.Reverse()), new DeviceAddress(bleAddressResponse.bytes));
                }
            }
        }

        /// <summary>
        /// Builds, but does not run, a read of one entry from the identity parameter array,
        /// working-values record 0. Returns false with a null command when the protocol version is
        /// too old or the array-read command is missing or unsupported.
        /// </summary>
        protected bool TryGetReadIdentityParameterById(
            IPiccoloProtocol? protocol,
            ushort parameterId,
            out IPiccoloCommand<(bool success, byte[]? bytes)>? tryReadArrayByIdCommand)
        {
            tryReadArrayByIdCommand = null;
            if (protocol?.Services?.ProtocolVersion < _minimumProtocolVersionToReadTheIrk)
            {
                return false;
            }

            // A null anywhere in this chain makes the expression true, so a missing service is
            // treated the same as an unsupported command.
            if (!protocol?.Services?.Programming?.Lpi?.GetParameterArrayById?.IsSupported ?? true)
            {
                BasicLogManager.GetLogger("ProFitWirelessDeviceConnectionBase").Warn($"Device {this.DeviceAddress} running Piccolo protocol version {protocol.Services.ProtocolVersion} did not support the LPI read parameter array by ID command.");
                return false;
            }

            tryReadArrayByIdCommand = protocol.Services.Programming.Lpi.GetParameterArrayById.CreateTryReadParameterByIdAsByteArrayCommand(
                (ushort)LpiParameterArrayIds.IdentityParameterArray,
                parameterId,
                (ushort)LpiParameterArrayRecordId.Record0WorkingValues,
                (ushort)0);
            return true;
        }
        /// <summary>
        /// Cancels the token first so the signal loop stops waiting, lets the base class release
        /// its resources, and only then disposes the token source.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this._cancellationTokenSource.Cancel();
                base.Dispose(disposing);
                this._cancellationTokenSource.Dispose();
            }
        }

        protected override void ClearConnectionReferences()
        {
            // Releasing the connection references here means disposing the BLE device connection
            // itself.
            this.BleDeviceConnection.Dispose();
        }

        protected override void OnBleDeviceConnectionDisconnected()
        {
            // Stops signal polling as soon as the link drops, before the base class handles the
            // disconnect.
            this._cancellationTokenSource.Cancel();
            base.OnBleDeviceConnectionDisconnected();
        }

        /// <summary>
        /// The device IRK as read over Piccolo, or reported by the LE-capable programmer in use.
        /// May be null if the device resolvable private address isn't used to identify the device,
        /// or if the device firmware doesn't provide that information.
        /// </summary>
        public IIdentityResolvingKeyCollection? IdentityResolvingKey { get; private set; }

        /// <summary>
        /// The first IRK to arrive wins: once the property is set, later calls return at once. If
        /// the bond store has no IRK yet, the new key is adopted, and it is stored when an identity
        /// address is known. If the store already has an IRK, the new key must match it byte for
        /// byte, or the mismatch is logged and an ArgumentException is thrown.
        /// </summary>
        private void UpdateBleIdentityInformationIfRequired(
            IIdentityResolvingKeyCollection identityResolvingKey,
            DeviceAddress? identityAddress = default)
        {
            IBleDeviceIdentity? addedOrExistingDevice = default;

            if (this.IdentityResolvingKey is not null)
            {
                // already set from another source that's already been checked
                return;
            }

            var existingDevice = BleDeviceConnection?.AsBleSecurityManagerDeviceConnection()?.DeviceIdentity;
            // An address from the existing identity or from the caller allows a new identity
            // record to be created.
            bool haveKnownIdentityAddress = existingDevice?.IdentityAddress is not null || identityAddress is not null;

            // if this is programmer-reported information, it was validated in the native code prior to being received.
            // if it's Piccolo-reported information, we need to verify it using an LE link key.
            // both should also be encrypted over the wire.
            identityResolvingKey.ThrowIfNull(nameof(identityResolvingKey));

            if (existingDevice?.IdentityResolvingKey is null)
            {
                // store the updated bonding information for the device. if there was no ID yet, try to add it
                // if the firmware didn't already, since the aid address was already determined but not stored
                if (haveKnownIdentityAddress)
                {
                    // The existing identity address takes priority over the one passed in. The
                    // existing bond keys and identifier are carried over, so only the IRK is new.
                    BleDeviceIdentity newId = new(
                        existingDevice?.IdentityAddress ?? identityAddress,
                        identityResolvingKey,
                        existingDevice?.PeripheralBondKeys,
                        existingDevice?.OpaqueBleDeviceIdentifier);

                    // The result of the store is not checked; the new key is adopted either way.
                    _bleProgrammerConnection?.BleDeviceIdentityStore?.TryAddOrGetExisting(newId, out addedOrExistingDevice);
                }

                this.IdentityResolvingKey = identityResolvingKey;
                return;
            }

            // else, the device hasn't been updated - verify that the previously stored IRK matches the new value
            if (!identityResolvingKey.SequenceEqual(existingDevice.IdentityResolvingKey))
            {
                StringBuilder errorInfo = new(512);
                errorInfo.AppendLine(FormattableString.Invariant($"The IRK provided to {nameof(UpdateBleIdentityInformationIfRequired)} for {existingDevice.IdentityAddress} didn't match the known IRK reported by the programmer."));
                errorInfo.AppendLine(FormattableString.Invariant($"Provided IRK: {identityResolvingKey.ToHexString(" ")}; known IRK from programmer: {existingDevice.IdentityResolvingKey.ToHexString(" ")}"));

                BasicLogManager.GetLogger(nameof(ProFitBluetoothConnection)).Error(errorInfo.ToString());
                throw new ArgumentException($"The IRK provided to {nameof(UpdateBleIdentityInformationIfRequired)} for {existingDevice.IdentityAddress} didn't match the known IRK reported by the programmer.", nameof(identityResolvingKey));
            }

            // On a match, the stored collection is kept instead of the one passed in.
            this.IdentityResolvingKey = existingDevice.IdentityResolvingKey;
        }

        /// <summary>
        /// Gets the response from a command, when it is optional. If the response is not available, logs an info message.
        /// </summary>
        /// <typeparam name="T">The type of the response object to the passed-in command.</typeparam>
        /// <param name="commandResults">The result container to provide the command response to the command.</param>
        /// <param name="command">The command whose response should potentially be retrieved.</param>
        /// <param name="logger">A logger to log suppressed exceptions to as informational logs.</param>
        /// <param name="commandResponse">The command response, or default.</param>
        private static void TryGetCommandResponseOrSuppressError<T>(IPiccoloExecutedCommandsResponses commandResults, IPiccoloCommand<T>? command, ICategorizedLogger logger, bool isOptional, string commandType, out T? commandResponse)
        {
            commandResponse = default;
            try
            {
                if (isOptional)
                {
                    commandResults.TryGetCommandResponse(command, out commandResponse);
                }
                else
                {
                    commandResponse = commandResults.GetCommandResponse(command);
                }
            }
            catch (Exception ex)
            {
                logger.Info(FormattableString.Invariant($"Error decoding {commandType}"), ex);
            }
        }
    }
}
