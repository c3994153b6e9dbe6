/*
 * Inspects a device's DFU state and its active and inactive firmware, decides whether it can roll
 * back to the inactive partition, and triggers the rollback either with a DFU agent rollback
 * request or with a reboot into the other partition. It then reconnects and confirms the result.
 * GetVersionsAndStateAsync is the shared probe: GetIsPossibleToRollbackAsync, AttemptRollbackAsync
 * and TryConfirmTargetImageAsync each call it first on the protocol they receive.
 * RollbackDeviceIfPossibleAsync drives the whole sequence: connect, check, optionally clear Mozart
 * bonds and reconnect, encrypt, attempt, wait, rediscover and confirm. Calls share no state except
 * the static version thresholds, and each method disposes only the connections and protocols it
 * owns under its own flags.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters;
using PRINOZO.Common.Parameters.LogicalModel;
using PRINOZO.FCP.FirmwareControl;
using PRINOZO.FCP.Parameters;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Programmers.Connection.SecurityManager;
using PRINOZO.FCP.Protocols;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.System;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using Nito.AsyncEx;

namespace PRINOZO.CalteVo.FirmwareServices.DeviceFirmwareUpdate.Implementation
{
    /// <summary>
    /// Implements the rollback bits of the FCP doc, generally will only roll back firmware 
    /// activated via DFU (in other words, it won't work right after initial programming).
    /// </summary>
    public static class DfuRollbackHelper
    {
        #region Implementation

        /// <summary>
        /// Against Zurich firmware only, this firmware and onward allow DFU rollback
        /// </summary>
        private static readonly FirmwareVersion _zurichFirmwareWhereRollbackWasFixedInTarget =
            FirmwareVersion.Parse("8.4.0.13.0"); // "8.4 AM";
        
        /// <summary>
        /// Against Zurich firmware only, this firmware is released, but with a bug that breaks most features of DFU rollback
        /// </summary>
        private static readonly FirmwareVersion _zurichFirmwareWhereRollbackBrokeInTarget =
            FirmwareVersion.Parse("8.4.0.0.0"); // "8.4 PE, DP1, double chirp shows on rollback but works.";

        /// <summary>
        /// FCP 1.19 of the DFU request agent is the first version to properly support ack
        /// live swapping and rollbacks on zurich after newer firmware is installed.
        /// </summary>
        private static readonly FirmwareVersion _rollbackV2IntroducedInLamarrFirmware =
            FirmwareVersion.Parse("8.4.0.7.0"); // _275_1.100.0.30297

        /// <summary>
        /// Mozart firmware lower than this versions requires reset of inactive partition bond
        /// keys before rollback
        /// </summary>
        private static readonly FirmwareVersion
            _mozartFirmwareCutoffWhichRequiresInactivePartitionBondKeyErase =
            FirmwareVersion.Parse("10.0.0.13.65535");

        /// <summary>
        /// Returns a boolean indicating if the supplied firmware build has a bug on the anti rollback agent.
        /// </summary>
        /// <param name="version">The version to check against.</param>
        /// <returns>A boolean indicating if the supplied firmware build has a bug on the anti rollback agent.</returns>
        private static bool IsFirmwareVersionAffectedByARollbackBug(FirmwareVersion version)
        {
            // Only Lamarr versions are range-checked; any other platform reports false without
            // comparing.
            if (version.FirmwarePlatform != FirmwarePlatform.Lamarr)
                return false;

            // The range is half-open: a Lamarr version that compares equal to 8.4.0.0.0 is inside
            // it, and one that compares equal to 8.4.0.13.0 is outside it.
            return version.CompareTo(_zurichFirmwareWhereRollbackBrokeInTarget) >=
                   0 &&
                   version.CompareTo(_zurichFirmwareWhereRollbackWasFixedInTarget) <
                   0;
        }

        /// <summary>
        /// Reports whether two versions sit on the same side of the Lamarr rollback v2 threshold,
        /// so that both firmwares understand the same DFU rollback request. Only versionOne's
        /// platform is checked, and the comparison is against the 8.4.0.7.0 threshold.
        /// </summary>
        private static bool AreVersionsCompatibleForDfuAgentRollback(FirmwareVersion versionOne, FirmwareVersion versionTwo)
        {
            // For non-Lamarr platforms no threshold applies, and the pair always counts as
            // compatible.
            if (versionOne.FirmwarePlatform != FirmwarePlatform.Lamarr)
                return true;

            var versionOneIsNew = versionOne.CompareTo(_rollbackV2IntroducedInLamarrFirmware) >= 0;
            var versionTwoIsNew = versionTwo.CompareTo(_rollbackV2IntroducedInLamarrFirmware) >= 0;

            // Both at or above the threshold, or both below it, returns true. For example, one
            // version comparing equal to 8.4.0.7.0 and the other comparing below it returns false.
            return versionOneIsNew == versionTwoIsNew;
        }

        /// <summary>
        /// Sends four read commands as one batch and reduces them to the tuple that every public
        /// method starts from: the inactive version (null when unreadable), the DFU agent state and
        /// error, whether an agent rollback is usable, whether the inactive version was read, the
        /// active partition and the active version.
        /// </summary>
        private static async Task<(
                FirmwareVersion? inactiveFwVersion,
                DfuStatesV1 state,
                DfuErrors error,
                bool supportsV2Rollback,
                bool readInactiveFirmwareVersionSuccess,
                RebootPartitionsV1 activePartition,
                FirmwareVersion activeFwVersion)>
            GetVersionsAndStateAsync(IPiccoloProtocol protocol)
        {
            var commandProcessor = protocol.CommandProcessor;

            // The results in the deconstruction below are paired with the commands by position:
            // getDfuStatusResult comes from getBleDfuStatusCommand (the DeviceFirmwareUpdate
            // status), and dfuStatusCommandResult comes from getDfuStatusCommand (the System
            // status).
            var getFwVersionCommand =
                protocol.Services.Programming.Device.GetFirmwareVersionV1.CreateCommand();
            var getBleDfuStatusCommand =
                protocol.Services.Programming.Device.DeviceFirmwareUpdate.GetStatusV1
                    .CreateCommand();
            var getInactiveFwVersionCommand =
                protocol.Services.Programming.Device
                    .GetInactiveFirmwareVersionV1.CreateCommand();
            var getDfuStatusCommand =
                protocol.Services.Programming.Device.System.GetStatusV1.CreateCommand();
            
            var  (getInactiveFwVersionResult, 
                    getDfuStatusResult,
                    dfuStatusCommandResult, 
                    getFwVersionResult) = 
                   await commandProcessor.ExecuteOptionalCommandsAsync(
                            getInactiveFwVersionCommand,
                            getBleDfuStatusCommand,
                            getDfuStatusCommand,
                            getFwVersionCommand)
                        .ConfigureAwait(false);

            // State and error from the DeviceFirmwareUpdate status drive the agent rollback flag
            // computed here and also the early exits in the public methods.
            var state = getDfuStatusResult.Value.State;
            var error = getDfuStatusResult.Value.Error;
            // A null Value lifts the comparison to false, and any value whose AsInt64 is not
            // positive also counts as unreadable. Either way the inactive partition is treated as
            // one that can't be rolled back to.
            var readInactiveFwSuccessfully = getInactiveFwVersionResult.Value?.AsInt64() > 0; // can be default if reading inactive is impossible
            var supportsDfuAgentRollback =
                readInactiveFwSuccessfully &&
                IsFirmwareVersionAffectedByARollbackBug(getInactiveFwVersionResult.Value);

            // The flag returned to callers needs all four conditions: the inactive version was
            // read; the agent state is Success_2_2 or Repeated_ack_after_rollback_4_4; the
            // inactive version is outside the range IsFirmwareVersionAffectedByARollbackBug
            // reports; and both versions sit on the same side of the Lamarr v2 threshold. A state
            // of Live_swap_done_09_09 alone makes it false, whatever the versions are.
            var deviceInstalledRollback =
                readInactiveFwSuccessfully && 
                (state == DfuStatesV1.Success_2_2 || state == DfuStatesV1.Repeated_ack_after_rollback_4_4) &&
                !supportsDfuAgentRollback &&  AreVersionsCompatibleForDfuAgentRollback(getFwVersionResult.Value, getInactiveFwVersionResult.Value);

            // The inactive version is nulled unless the read flag is set, so callers never see a
            // value the read rejected. The System status SecondPartition bit maps to Second or
            // First, so the active partition here is never null or ActivePartition.
            return (readInactiveFwSuccessfully ? getInactiveFwVersionResult.Value : null,
                    state,
                    error,
                    deviceInstalledRollback,
                    readInactiveFwSuccessfully,
                    dfuStatusCommandResult.Value.SecondPartition
                        ? RebootPartitionsV1.Second
                        : RebootPartitionsV1.First,
                    getFwVersionResult.Value);
        }
        
        /// <summary>
        /// Returns an open connection and a Piccolo protocol for the device. It reuses the caller's
        /// pair when that connection is still connected; otherwise it opens a new connection with
        /// up to initialConnectionMaxAttempts tries. A (null, null) result means cancellation or
        /// exhausted attempts. Objects created here are disposed on failure, and a live
        /// caller-supplied connection is never disposed here.
        /// </summary>
        private static async Task<(IDeviceConnection deviceConnection, IPiccoloProtocol protocol)>
            ConnectAndGetProtocolAsync(
                IProgrammableDevice programmableDevice,
                ICategorizedLogger categorizedLogger,
                IDeviceConnection existingConnection = null,
                IPiccoloProtocol existingProtocol = null,
                int initialConnectionMaxAttempts = 5,
                CancellationToken cancellationToken = default)
        {
            IDeviceConnection? deviceConnection = existingConnection;
            IPiccoloProtocol? protocol = existingProtocol;
            var appId = 0;

            // A protocol is accepted only together with its connection, because liveness is judged
            // from the connection alone a few lines below.
            if (existingProtocol != null && existingConnection == null)
                throw new ArgumentException(
                    "If an existing protocol is provided, an existing connection must also be provided.");

            var returningConnectionAndProtocolToCaller = false;
            // IsConnectedAsync is awaited only when a connection was supplied. Otherwise the flag
            // is false and the retry loop below runs.
            var alreadyConnectedToExistingDevice =
                existingConnection != null && await existingConnection.IsConnectedAsync().ConfigureAwait(false);
            if (existingConnection != null && !alreadyConnectedToExistingDevice)
            {
                categorizedLogger.Warn($"The existing connection {existingConnection.DeviceAddress} is not " +
                                       $"connected, disposing it now, will attempt to create a new connection.");

                // A dead caller-supplied connection is disposed right away, and the loop below
                // then opens a fresh one in its place. Its protocol is bound to that connection,
                // so it is dropped too and a new one is built.
                existingConnection.Dispose();
                existingProtocol?.Dispose();
                protocol = null;
            }

            // When the caller's connection is live, errors must leave the caller's objects intact,
            // so the finally block skips disposal. A dead supplied connection was already disposed
            // above and gets no such protection.
            var skipDisposeOnError = existingConnection != null && alreadyConnectedToExistingDevice;

            try
            {
                // Connect to the device, giving multiple attempts to do so.
                if (!alreadyConnectedToExistingDevice)
                {
                    // Attempts are counted from zero. With the default of 5, failures on attempts
                    // 0 to 3 retry at once with no delay, and a failure on attempt 4 returns
                    // (null, null).
                    var connectionAttempt = 0;
                    while (connectionAttempt < initialConnectionMaxAttempts)
                    {
                        // Cancellation is checked only between attempts, not while an OpenAsync
                        // call is running.
                        if (cancellationToken.IsCancellationRequested)
                        {
                            categorizedLogger.Info($"The caller cancelled their token, ending (re)connect attempts.");
                            return (null, null);
                        }

                        try
                        {
                            deviceConnection = await programmableDevice.OpenAsync().ConfigureAwait(false);
                            // A successful open leaves the loop at once, so the counter is not
                            // advanced for it.
                            break;
                        }
                        catch (Exception ex)
                        {
                            categorizedLogger.Error(
                                $"Caught {ex.Message} attempting to connect to the device, retrying...", ex);
                                
                            if (connectionAttempt == (initialConnectionMaxAttempts - 1))
                                return (null, null);
                        }

                        connectionAttempt++;
                    }
                }

                // The application id is needed only to build a new protocol. When a supplied
                // protocol survives, appId stays 0 and is never used, because the ??= assignments
                // below do not run.
                if (protocol == null)
                    appId = await deviceConnection.IdentifyApplicationIdAsync().ConfigureAwait(false);

                // BLE connections get a protocol bound to the Piccolo access point characteristic.
                // Any other connection is cast with 'as' to IWiredDeviceConnection, which yields
                // null for a connection of neither kind.
                if (deviceConnection is IBleDeviceConnection bleDeviceConnection)
                {
                    protocol ??=
                        await FirmwareProtocolFactory.Common.CreatePiccoloProtocolAsync(bleDeviceConnection, appId,
                                ZenrovioBleUuids.PiccoloAccessPoint1CharacteristicUuid, true, null, categorizedLogger)
                            .ConfigureAwait(false);
                }
                else
                {
                    protocol ??=
                        await FirmwareProtocolFactory.Common.CreatePiccoloProtocolAsync(
                                deviceConnection as IWiredDeviceConnection, appId, null, categorizedLogger)
                            .ConfigureAwait(false);
                }

                // Set just before returning so the finally block knows ownership passes to the
                // caller. Any exception before this point leaves it false, and cleanup runs.
                returningConnectionAndProtocolToCaller = true;

                return (deviceConnection, protocol);
            }
            finally
            {
                // Cleanup runs only on failure paths, and only when the objects are not a live
                // caller-supplied pair. The (null, null) returns inside the loop also reach here
                // with the flag still false.
                if (!returningConnectionAndProtocolToCaller && !skipDisposeOnError)
                {
                    protocol?.Dispose();
                    deviceConnection?.Dispose();
                }
            }
        }

        #endregion Implementation

        #region Public interfaces

        /// <summary>
        /// Determines if DFU rollback is possible on the device.
        /// </summary>
        /// <param name="protocol">The protocol object being used to communicate with the device.</param>
        /// <param name="allowManualRollbackViaSysRebootIntoInactivePartition">Indicates whether to allow rebooting into the other partition to roll back the device</param>
        /// <param name="categorizedLogger">The logger to log details to.</param>
        /// <returns>The result describing whether a rollback is possible.</returns>
        public static async Task<DfuRollbackResult> GetIsPossibleToRollbackAsync(IPiccoloProtocol protocol,
            bool allowManualRollbackViaSysRebootIntoInactivePartition,
            ICategorizedLogger categorizedLogger)
        {
            protocol.ThrowIfNull(nameof(protocol));
            categorizedLogger.ThrowIfNull(nameof(categorizedLogger));
            // Reads the device once, then checks the exits in order: an unreadable inactive
            // partition; an unacknowledged image that will revert by itself; and manual rollback
            // disallowed while the DFU agent can't be used. Each exit reports rollback as not
            // possible and uses the reason as the message. Passing all three reports it as
            // possible, with a warning when only a manual rollback remains.
            var (inactiveFwVersion, state, error, supportsV2Rollback, readInactiveFirmwareVersionSuccess,
                activePartition, activeFwVersion) = await GetVersionsAndStateAsync(protocol).ConfigureAwait(false);
            
            
            // Without an inactive version there is nothing to roll back to, so this exit is
            // checked first.
            if (!readInactiveFirmwareVersionSuccess)
            {
                categorizedLogger.Warn("The firmware on the inactive partition cannot be read. Cannot roll this aid back.");
                return new DfuRollbackResult(true, activeFwVersion, activePartition, inactiveFwVersion, false, false, false, false, "The firmware on the inactive partition cannot be read. Cannot roll this aid back.");
            }

            // In these two states the running image is still unacknowledged and the device reverts
            // on its own, so another rollback is refused.
            if (state == DfuStatesV1.Live_swap_done_09_09 || state == DfuStatesV1.Rollback_timer_running_0c_12)
            {
                categorizedLogger.Warn("The aid is on target firmware that hasn't been acknowledged via DFU and " +
                                       "will roll back shortly/on the next reboot.");

                return new DfuRollbackResult(true, activeFwVersion, activePartition, inactiveFwVersion, false, false, false, false, "The aid is on target firmware that hasn't been acknowledged via DFU and will roll back shortly/on the next reboot.");
            }

            // With manual rollback disallowed, the only path left is a DFU agent request, and the
            // probe has just reported it as unusable.
            if (!allowManualRollbackViaSysRebootIntoInactivePartition &&
                !supportsV2Rollback)
            {
                categorizedLogger.Error("allowManualRollbackViaSysRebootIntoInactivePartition " +
                                        "was false and the DFU agent cannot be used to roll back the aid. Cannot proceed.");
                return new DfuRollbackResult(true, activeFwVersion, activePartition, inactiveFwVersion, false, false, false, false, "allowManualRollbackViaSysRebootIntoInactivePartition was false and the DFU agent cannot be used to roll back the aid. Cannot proceed.");
            }

            // From here the result is possible. This block only logs which condition rules out the
            // agent path, checked in order: the inactive version falls in the flagged Lamarr
            // range, the two versions fall on different sides of the v2 threshold, or otherwise
            // the agent state.
            if (allowManualRollbackViaSysRebootIntoInactivePartition && !supportsV2Rollback)
            {
                if (IsFirmwareVersionAffectedByARollbackBug(inactiveFwVersion))
                {
                    categorizedLogger.Warn("The inactive firmware on the aid has a bug with DFU rollback support, " +
                                           "the DFU agent rollback feature can't be used, but a manual rollback " +
                                           "can be attempted.");
                }
                else if (!AreVersionsCompatibleForDfuAgentRollback(activeFwVersion, inactiveFwVersion))
                {
                    categorizedLogger.Warn("The inactive firmware on the aid doesn't support the same version of the " +
                                           "DfuRequest to roll back the aid as the active firmware does, a manual " +
                                           "rollback can be attempted.");
                }
                else
                {
                    categorizedLogger.Warn($"The aid is in state {state}, the DFU agent rollback " +
                                           $"feature can't be used, but a manual rollback can be attempted.");
                }
            }

            // Reached either because the agent path is usable or because manual rollback is
            // allowed. The fifth argument marks rollback as possible, and no message is set.
            return new DfuRollbackResult(
                true,
                activeFwVersion,
                activePartition,
                inactiveFwVersion,
                true,
                false,
                false,
                false,
                null);
        }

        /// <summary>
        /// Rolls back the device to the firmware on its inactive partition if possible, then reconnects to it
        /// and confirms the target image.
        /// </summary>
        /// <param name="programmerConnection">The programmer connection represent PRINOZO's connection to a device.</param>
        /// <param name="programmableDevice">The programmable device to roll back.</param>
        /// <param name="justCheckIfRollbackIsPossible">If set, checks if rollback is possible only
        /// and returns immediately after that check is done.</param>
        /// <param name="categorizedLogger">The logger we should use to log status details to.</param>
        /// <param name="returnConnectionUsedToConfirmTargetVersion">Should we return the connection used</param>
        /// <param name="maxConnectionAttempts">The number of times we will attempt to connect to the aid.</param>
        /// <returns>The rollback result and, if requested and confirmed, the connection used to confirm the target version.</returns>
        public static async Task<(DfuRollbackResult dfuRollbackResult, IDeviceConnection? returnedDeviceConnection)>  RollbackDeviceIfPossibleAsync(
            IProgrammerConnection programmerConnection,
            IProgrammableDevice programmableDevice,
            bool justCheckIfRollbackIsPossible,
            ICategorizedLogger categorizedLogger,
            bool returnConnectionUsedToConfirmTargetVersion = false,
            bool allowManualRollback = true,
            bool preferManualRollback = false,
            bool skipMozartClearBondReinitReconnectSetupStep = false,
            IDeviceConnection optionalInitialDeviceConnectionInstance = null,
            IPiccoloProtocol optionalInitialProtocolInstance = null,
            int maxConnectionAttempts = 5,
            CancellationToken cancellationToken = default)
        {
            // Runs the full rollback: connect, check, optionally prepare Mozart bonds, trigger,
            // wait, then rediscover and confirm. Cancellation before the attempt starts returns a
            // 'Cancelled' result; cancellation or any other exception after it starts is rethrown.
            // The finally block decides what to dispose from the ownership and progress flags.
            programmerConnection.ThrowIfNull(nameof(programmerConnection));
            programmableDevice.ThrowIfNull(nameof(programmableDevice));
            categorizedLogger.ThrowIfNull(nameof(categorizedLogger));

            // A protocol is accepted only together with its connection; ConnectAndGetProtocolAsync
            // enforces the same rule again.
            if (optionalInitialProtocolInstance != null)
            {
                if (optionalInitialDeviceConnectionInstance == null)
                {
                    throw new ArgumentException("Must provide the device connection instance " +
                                                "associated with the protocol if using optionalInitialProtocolInstance.",
                        nameof(optionalInitialDeviceConnectionInstance));
                }
            }
            

            // These flags record how far the sequence got. They fill every early result and decide
            // disposal in the finally block.
            var possibleToRollback = false;
            var learnedWhetherRollbackIsPossible = false;
            var startingRollbackAttempt = false;
            var caughtUnexpectedException = false;
            var didRollbackAndConfirm = false;

            IDeviceConnection? deviceConnection = optionalInitialDeviceConnectionInstance;
            IPiccoloProtocol? protocol = optionalInitialProtocolInstance;
            FirmwareVersion? sourceVersion = null;
            FirmwareVersion? inactiveVersion = null;
            // Starts as ActivePartition and is replaced by the checked result's concrete partition
            // once the possibility check passes.
            RebootPartitionsV1? activePartition = RebootPartitionsV1.ActivePartition;

            DfuRollbackResult? startRollbackResult = null;
            // The linked source lets the connect loop, the delay and rediscovery observe the
            // caller's token. It is disposed when the method exits.
            using var linkedToken = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            try
            {
                IBleDeviceIdentity? deviceIdentity = null;
                (deviceConnection, protocol) = 
                    await ConnectAndGetProtocolAsync(programmableDevice, categorizedLogger, optionalInitialDeviceConnectionInstance, optionalInitialProtocolInstance, maxConnectionAttempts, linkedToken.Token)
                        .ConfigureAwait(false);

                // A null connection comes from cancellation or exhausted connection attempts, and
                // nothing on the device has been changed yet.
                if (deviceConnection == null)
                {
                    categorizedLogger.Error("Could not connect to the device or failed to read the appid/version.");
                    return (new DfuRollbackResult(
                        learnedWhetherRollbackIsPossible,
                        sourceVersion,
                        null,
                        null,
                        possibleToRollback,
                        startingRollbackAttempt,
                        false,
                        false,
                        "Could not connect to the device or failed to read the appid/version."), null);
                }

                var rollbackAllowedResult = await 
                    GetIsPossibleToRollbackAsync(protocol, allowManualRollback, categorizedLogger)
                        .ConfigureAwait(false);

                // The single '|' is a non-short-circuit OR. The check result is returned as is
                // when rollback isn't possible or when only the check was requested. For example,
                // justCheckIfRollbackIsPossible set with a possible rollback still returns here,
                // with no connection.
                if (!rollbackAllowedResult.WasPossibleToRollback | justCheckIfRollbackIsPossible)
                    return (rollbackAllowedResult, null);
                
                
                (learnedWhetherRollbackIsPossible, sourceVersion, activePartition, inactiveVersion, possibleToRollback, _, _, _, _) = rollbackAllowedResult;
                // From here the device state may change. That is why cancellation after this point
                // is rethrown and both objects are disposed in the finally block even when the
                // caller supplied them.
                startingRollbackAttempt = true;

                // In FCP 5.1, Mozart needs to drop ble connection first before rollback, aka same as the init, which
                // doesn't delete bonds
                // must disconnect first, clear the bond keys, from the bonded connection
                // then reconnect and carry on -- this is only done if we need to do a reboot into the inactive
                // partition, and skip the setup step if configured by the calling application
                if (skipMozartClearBondReinitReconnectSetupStep == false &&  sourceVersion.FirmwarePlatform == FirmwarePlatform.Mozart)
                {
                    // The 'as' cast yields null for a non-BLE connection, so wired Mozart devices
                    // skip bond clearing. The helper returns the reconnected connection, protocol,
                    // device and identity, which replace the current ones.
                    if ((deviceConnection as IBleDeviceConnection) is { } asBleDevice)
                    {
                        (deviceConnection, protocol, programmableDevice, deviceIdentity) =
                            await ClearBondKeysAndReconnectAsync(asBleDevice, protocol, programmerConnection as IBleProgrammerConnection,
                                programmableDevice as IBleProgrammableDevice, asBleDevice.AsBleSecurityManagerDeviceConnection().DeviceIdentity, categorizedLogger, maxConnectionAttempts).ConfigureAwait(false);
                    }
                }

                // Encrypts the BLE link before the trigger and keeps its identity; that identity's
                // resolving key is used after the reboot to find the device again.
                var asBleDevice2 = deviceConnection as IBleDeviceConnection;
                if (asBleDevice2 != null)
                {
                    await asBleDevice2.AsBleDeviceConnection()
                        .AsBleSecurityManagerDeviceConnection().EncryptAsync().ConfigureAwait(false);
                    
                    deviceIdentity = asBleDevice2.AsBleDeviceConnection()
                        .AsBleSecurityManagerDeviceConnection().DeviceIdentity;
                }
                
                // Both objects are disposed when this block ends, whether or not the trigger
                // succeeded, because the device reboots after a successful trigger.
                using (deviceConnection)
                using (protocol)
                {
                    // 9) Once the rollback command is successful, or you call SysReboot into the opposite partition,
                    // the portable
                    // exits programming mode, reboots (takes up to 30s to roll back), and runs the application.
                    
                    // Note: this is considered a success if rollback is possible and we trigger it and wait for the device
                    // to disconnect, even if rollbackConfirmedSuccessfully is false.
                    var startRollbackAttemptResult =
                        startRollbackResult =
                            await AttemptRollbackAsync(deviceConnection, protocol, allowManualRollback, preferManualRollback, true, categorizedLogger)
                                .ConfigureAwait(false);
                    
                    // RollbackSucceeded false means the trigger was not sent. The result is marked
                    // as attempted, and no connection is returned.
                    if (!startRollbackAttemptResult.RollbackSucceeded)
                    {
                        categorizedLogger.Warn("Could not roll back the device. Unless you got more specific details above, " +
                                               "you may need to revert versions manually.");
                        return (startRollbackResult with
                        {
                            RollbackSucceeded = false,
                            WasRollbackAttempted = true
                        }, null);
                    }
                }

                // A fixed pause before rediscovery. The delay observes the linked token, so
                // cancellation here is rethrown because the rollback has already started.
                categorizedLogger.Info("Waiting 10 seconds.");
                await Task.Delay(TimeSpan.FromSeconds(10), linkedToken.Token).ConfigureAwait(false);
                
                // 10) Retry discovering the device. Once this succeeds, call ConfirmTargetVersionHelper to confirm it is back on the device.
                // If this fails, or something bad happened here (in steps 8-10) above -- the device needs to be
                // power cycled and an attempt to reconnect done manually to confirm it still converged to target.
                // Always rediscover and reconnect, as right after the rollback via DFU Request, the protocol object stops
                // working - even though it has a shadow connection of some sort to the device after that (if using BLE).
                // We also need a new connection object if using some of the other windows back-ends as they will all turn garbage
                // once the device reboots.
                var (confirmedIt, confirmedItConnection) = 
                    await RediscoverDeviceAndConfirmTargetImageAsync(deviceIdentity, programmerConnection, programmableDevice,
                        categorizedLogger, startRollbackResult,
                        waitDurationForReconnectAfterRollback: null,
                        cancellationToken: linkedToken.Token).ConfigureAwait(false);

                // The confirmed connection replaces the one disposed above, so the finally block
                // can either keep it or dispose it.
                didRollbackAndConfirm = confirmedIt;
                deviceConnection = confirmedItConnection;

                // '&' binds tighter than '?:', so the connection is returned only when the caller
                // asked for it and the confirmation succeeded.
                return (new DfuRollbackResult(
                            learnedWhetherRollbackIsPossible,
                            sourceVersion,
                            activePartition,
                            inactiveVersion,
                            possibleToRollback,
                            true,
                            didRollbackAndConfirm,
                            startRollbackResult.UsedDfuAgentRollbackFeature,
                            $"Rollback confirmed: {didRollbackAndConfirm}"),
                        returnConnectionUsedToConfirmTargetVersion & didRollbackAndConfirm ? deviceConnection : null);
            }
            catch (OperationCanceledException)
            {
                categorizedLogger.Info("Cancellation requested, was aid state already potentially modified by now: " +
                                       $"{startingRollbackAttempt}");
                // Cancellation before the rollback started becomes a normal 'Cancelled' result.
                // After it started, the flag forces disposal and the exception propagates.
                caughtUnexpectedException = startingRollbackAttempt;
                if (startingRollbackAttempt)
                    throw;
                return (new DfuRollbackResult(learnedWhetherRollbackIsPossible, sourceVersion, activePartition, inactiveVersion, possibleToRollback, false, false,
                    startRollbackResult?.UsedDfuAgentRollbackFeature ?? false, "Cancelled"), null);
            }
            catch (Exception ex)
            {
                categorizedLogger.Error($"Failure due to exception.", ex);
                // Any other exception marks the objects for disposal, even caller-supplied ones,
                // and then propagates.
                caughtUnexpectedException = true;
                throw;
            }
            finally
            {
                // dispose protocol and device connection, unless we are allowed to keep the connection
                // if for some reason we rebooted at this point, we need to get rid of the device connection.
                if (optionalInitialProtocolInstance == null || caughtUnexpectedException || startingRollbackAttempt)
                    protocol?.Dispose();
                // The connection survives only when the caller supplied it and the attempt never
                // started without an error, or when it is the confirmed connection being returned.
                // For example, a plain check with a supplied pair leaves both objects open.
                if ((optionalInitialDeviceConnectionInstance == null || caughtUnexpectedException || startingRollbackAttempt)
                    && !(didRollbackAndConfirm && returnConnectionUsedToConfirmTargetVersion))
                    deviceConnection?.Dispose();
            }
        }
        
        
        /// <summary>
        /// Prepares a Mozart device for rollback. It clears bond keys and reinitialises the device
        /// over the current protocol, waits for the link to drop, and disposes the old connection
        /// and protocol. It then rediscovers the device by its identity resolving key and connects
        /// again. Failures while clearing are logged and swallowed. A device that is not found
        /// again yields all-null results.
        /// </summary>
        private static async Task<(IDeviceConnection deviceConnection, IPiccoloProtocol protocol, IBleProgrammableDevice?
            programmableDevice, IBleDeviceIdentity? deviceIdentity)>
            ClearBondKeysAndReconnectAsync(
                IBleDeviceConnection deviceConnection,
                IPiccoloProtocol protocol,
                IBleProgrammerConnection programmerConnection,
                IBleProgrammableDevice programmableDevice,
                IBleDeviceIdentity deviceIdentity,
                ICategorizedLogger categorizedLogger,
                int maxConnectionAttempts = 5,
                CancellationToken cancellationToken = default)
            {
            // Set by the Disconnected handler so the outer finally can wait for the drop rather
            // than sleep for a fixed time.
            var disconnectedEvent = new AsyncManualResetEvent();
            // Raised just before ClearBondKeysAsync and lowered right after it, so the catch below
            // can tell an exception thrown by that command from one thrown before it.
            var usedClearBondKeys = false;

            deviceConnection.ThrowIfNull(nameof(deviceConnection));
            protocol.ThrowIfNull(nameof(protocol));
            programmerConnection.ThrowIfNull(nameof(programmerConnection));
            programmableDevice.ThrowIfNull(nameof(programmableDevice));
            categorizedLogger.ThrowIfNull(nameof(categorizedLogger));

            // Subscribed before any command is sent, so a disconnect caused by the reinit is not
            // missed. It is removed in the outer finally.
            EventHandler<BluetoothDeviceDisconnectedEventArgs> onDisconnected =
                (sender, args) => disconnectedEvent.Set();
            deviceConnection.Disconnected += onDisconnected;

            try
            {
                try
                {
                    // The identity is read from the live connection and overwrites the argument,
                    // because discovery below needs it after this connection is disposed.
                    deviceIdentity = deviceConnection.AsBleSecurityManagerDeviceConnection().DeviceIdentity;

                    categorizedLogger.Info("Attempting to clear bond keys first then will disconnect on the Mozart device.");
                    categorizedLogger.Warn("Sending the clear bonds command - this may appear to fail on earlier firmware but still do what it is supposed to " +
                                            "do. " +
                                            "Don't be alarmed if you see an error right after this.");
                    usedClearBondKeys = true;
                    await protocol.Services.Programming.Device.RF.ClearBondKeysV1.ClearBondKeysAsync().ConfigureAwait(false);
                    usedClearBondKeys = false;

                    categorizedLogger.Info("Clearing bonds succeeded. Reinitializing the device.");
                    try
                    {
                        // Any exception from the reinit is swallowed, so a link that drops during
                        // it does not count as a bond-clearing failure.
                        await protocol.Services.Programming.Device.System.ReinitV1.ReinitAsync(ReinitTargetMemoriesV1.None).ConfigureAwait(false);
                    }
                    catch
                    {
                    }
                }
                finally
                {
                    if (protocol is not null)
                        protocol?.Dispose();
                 }
            }
            catch (Exception)
            {
                // This only logs; the method goes on to rediscovery either way.
                if (usedClearBondKeys)
                {
                    categorizedLogger.Warn("The clear bond keys command was sent. " +
                                           "The above could be expected on early Mozart firmware.");
                }
                else
                {
                    categorizedLogger.Warn("Failed to attempt to clear the bond keys. Retry the application if you get further errors," +
                                           " otherwise the app is moving on with the current keys in place.");
                }

            }
            finally
            {
                try
                {
                    // Waits at most 6 seconds for the disconnect. A timeout is swallowed, and the
                    // old objects are disposed regardless.
                    await disconnectedEvent.WaitAsync().WithTimeout(TimeSpan.FromSeconds(6)).ConfigureAwait(false);
                }
                catch
                {
                }

                protocol.Dispose();
                deviceConnection.Dispose();
                deviceConnection.Disconnected -= onDisconnected;
            }

            // Without an identity the device can't be found by key, so the supplied programmable
            // device is reused as it is.
            if (deviceIdentity is not null)
            {

                // The discovery window on the programmer's default BLE settings object is set to
                // 15 seconds before searching by resolving key.
                var discoverySetting = programmerConnection.DefaultBleDeviceDiscoverySettings;
                discoverySetting.DiscoveryDuration = TimeSpan.FromSeconds(15);
                
                programmableDevice = await programmerConnection.DiscoverBleDeviceAsync(deviceIdentity.IdentityResolvingKey,
                    discoverySetting,
                    cancellationToken).ConfigureAwait(false);

                // A device that is not advertising after the reinit ends the preparation. The
                // caller receives a null connection and protocol.
                if (programmableDevice == null)
                {
                    categorizedLogger.Error("Warning - your device is not advertising after a reinit. Please turn off" +
                                            " bluetooth on your phone if needed, and reset the aid and try again.");
                    return (null, null, null, null);
                }
            }

            // A fresh connection and protocol are built with no existing pair, so a failure inside
            // ConnectAndGetProtocolAsync disposes what it created and returns nulls.
            var (deviceConnection2, protocol2) = 
                await ConnectAndGetProtocolAsync(programmableDevice, categorizedLogger, initialConnectionMaxAttempts: maxConnectionAttempts,
                    cancellationToken: cancellationToken).ConfigureAwait(false);

            // Prefers the identity of the new connection and falls back to the one read before the
            // disconnect.
            return (deviceConnection2, protocol2, programmableDevice, 
                deviceConnection2?.AsBleDeviceConnection()?.AsBleSecurityManagerDeviceConnection()?.DeviceIdentity ??
                deviceIdentity);
        }
        /// <summary>
        /// Attempts to roll back the device.
        ///
        /// Remember, the device must have a supported DFU agent partition, have firmware loaded using the DFU agent,
        /// and not have already applied new firmware to the native firmware control block of FLASH.
        /// </summary>
        /// <param name="deviceConnection">The device connection to the current aid.</param>
        /// <param name="protocol">The protocol object associated with this device connection.</param>
        /// <param name="allowManualRollback">Should the application be allowed to reboot into the inactive partition
        /// if the device doesn't support an up to date version of the rollback agent? (enabled
        /// by default)</param>
        /// <param name="preferManualRollback">Should the application prefer manual rollback over using the DFU agent rollback mechanism
        /// when it's not known that the device supports the DFU agent the application is expecting? (disabled by default)</param>
        /// <param name="clearBondKeys">TRUE if needed for mozart using the full rollback (not via DFU Requests 0A/0C)
        /// as this erases the bonds if it rolls back. False to use the alternative rollback request kinds, 0a, 0c.
        /// </param>
        /// <param name="categorizedLogger">The logger to print information to if needed. This cannot be null.</param>
        /// <param name="maxWaitForDisconnectAfterTriggeringRollback">How long to wait for the device to disconnect after the rollback
        /// has been triggered. If omitted, we wait 10 seconds. A BLE device that doesn't disconnect within this time causes an exception.</param>
        /// <returns>The result indicating if rollback was possible and whether it was triggered.</returns>
        public static async Task<DfuRollbackResult> AttemptRollbackAsync(
            IDeviceConnection deviceConnection,
            IPiccoloProtocol protocol,
            bool allowManualRollback,
            bool preferManualRollback,
            bool clearBondKeys,
            ICategorizedLogger categorizedLogger, TimeSpan? maxWaitForDisconnectAfterTriggeringRollback = null)
        {
            #region Argument checks

            // Re-reads the device, then returns early when the inactive version is unreadable, or
            // when manual rollback is disallowed and the agent path is unusable. Otherwise it
            // enters programming mode when needed, optionally clears bond keys, and picks a DFU
            // rollback request. It then sends either the agent request or a reboot into the other
            // partition and waits for the disconnect. A successful result means the trigger was
            // sent, not that the rollback finished.
            deviceConnection.ThrowIfNull(nameof(deviceConnection));
            protocol.ThrowIfNull(nameof(protocol));
            categorizedLogger.ThrowIfNull(nameof(categorizedLogger));

            // Null selects the 10 second default; zero or negative values are rejected.
            if (maxWaitForDisconnectAfterTriggeringRollback.HasValue &&
                maxWaitForDisconnectAfterTriggeringRollback.Value <= TimeSpan.Zero)
            {
                throw new ArgumentOutOfRangeException(nameof(maxWaitForDisconnectAfterTriggeringRollback),
                    "Must provide a positive timespan value for maxWaitForDisconnectAfterTriggeringRollback.");
            }

            #endregion

            var (inactiveFwVersion, state, error, supportsV2Rollback, readInactiveFirmwareVersionSuccess,
                activePartition, activeFwVersion) = await GetVersionsAndStateAsync(protocol).ConfigureAwait(false);
            
            if (!readInactiveFirmwareVersionSuccess)
            {
                categorizedLogger.Warn("The firmware on the inactive partition cannot be read. Cannot roll this aid back.");
                return new DfuRollbackResult(true, activeFwVersion, activePartition, inactiveFwVersion, false, true, false, false, "The firmware on the inactive partition cannot be read. Cannot roll this aid back.");
            }

            // The same refusal as in GetIsPossibleToRollbackAsync, checked again against the state
            // read just now.
            if (!allowManualRollback && !supportsV2Rollback)
            {
                categorizedLogger.Warn(
                    "allowManualRollback was false and the DFU agent can't be used to rollback.");
                return new DfuRollbackResult(true, activeFwVersion, activePartition, inactiveFwVersion, false, true, false, false, "allowManualRollback was false and the DFU agent can't be used to rollback.");
            }

            // Manual rollback is chosen when the agent path is unusable or when the caller prefers
            // it. For example, supportsV2Rollback true with preferManualRollback true still
            // reboots into the other partition.
            var useManualRollbackFeature = !supportsV2Rollback || preferManualRollback;

            var enteredProgrammingModeSuccess = false;
            var triggeredRollback = false;

            // Programming mode is entered only for bond clearing or the manual path, and only if
            // the device is not already in it. enteredProgrammingModeSuccess records that this
            // method entered it.
            if (clearBondKeys || useManualRollbackFeature)
            {
                var status = await protocol.Services.Programming.Device.GetStatusV1.GetStatusAsync().ConfigureAwait(false);

                if (!status.ProgrammingMode)
                {
                    if (!await protocol.Services.Programming.Device.EnterProgrammingModeAsync(true, false)
                            .ConfigureAwait(false))
                    {
                        categorizedLogger.Error(
                            "Could not enter programming mode on the selected device. Reboot it and try again.");
                        return new DfuRollbackResult(true, activeFwVersion, activePartition, inactiveFwVersion, true, true, false, false, "Failed to enter programming mode.");
                    }

                    enteredProgrammingModeSuccess = true;
                }
            }

            try
            {
                ((IComponentContainer) protocol).GetComponent<IDeviceFirmwareUpdateImageConfirmation>();

                // Bond clearing is skipped for Lamarr. A Mozart inactive version at or below the
                // 10.0.0.13.65535 cutoff has its bond file overwritten directly; every other
                // non-Lamarr case sends the ClearBondKeys command.
                if (clearBondKeys && inactiveFwVersion.FirmwarePlatform != FirmwarePlatform.Lamarr)
                {
                    categorizedLogger.Info($"Clearing the bond key file in the inactive partition for a Mozart device.");

                    if (inactiveFwVersion.FirmwarePlatform == FirmwarePlatform.Mozart &&
                        inactiveFwVersion.CompareTo(_mozartFirmwareCutoffWhichRequiresInactivePartitionBondKeyErase) <= 0)
                    {
                        // clear bonding keys now, because we should be ready to reboot next
                        var deleteResult = await protocol.Services.Programming.Afs.GetAttributesV1.GetAttributesAsync(0, FileTypeIds.BondInformationFile, false)
                            .ConfigureAwait(false);

                        // The bond information file is overwritten in place with 0xFF bytes of its
                        // current length, so a 256-byte file becomes 256 bytes of 0xFF. A null or
                        // empty result leaves the file alone.
                        if (deleteResult != null && deleteResult.FileLength > 0)
                        {
                            await protocol.Services.Programming.Afs.WriteV1.WriteAsync(0, FileTypeIds.BondInformationFile,
                                false, 0,
                                Enumerable.Repeat(0xFF, (int) deleteResult.FileLength).Select(x => (byte) x).ToArray())
                                .ConfigureAwait(false);
                        }
                    }
                    else
                    {
                        await protocol.Services.Programming.Device.RF.ClearBondKeysV1.ClearBondKeysAsync()
                            .ConfigureAwait(false);
                    }
                }

                categorizedLogger.Info($"Rolling aid back to {inactiveFwVersion} from current version {activeFwVersion}. Aid will " 
                                       + $"reboot, take some time to roll back, then attempt to reconnect to this app and confirm.");

                // 3) Use the Device Firmware Update service to request the specified operation from the device.
                var requests = (await protocol.Services.Programming.Device.DeviceFirmwareUpdate
                    .GetRequestCapabilitiesV1.GetRequestCapabilitiesAsync().ConfigureAwait(false)).Select(x =>
                    (DfuRequestsV1) x).ToDictionary(x => x);

                DfuRequestsV1? rollbackToUse;

                // RollbackV2 is preferred over Rollback. Null means the device advertises neither
                // request.
                if (requests.ContainsKey(DfuRequestsV1.RollbackV2))
                    rollbackToUse = DfuRequestsV1.RollbackV2;

                else if (requests.ContainsKey(DfuRequestsV1.Rollback))
                    rollbackToUse = DfuRequestsV1.Rollback;

                else
                    rollbackToUse = null;

                // Without a known request, the only path left is the manual reboot, and the caller
                // has disallowed it.
                if (rollbackToUse == null && !allowManualRollback)
                {
                    categorizedLogger.Error("The aid does not support rollback requests and allowManualRollback is " +
                                            "false. Cannot proceed.");
                    return new DfuRollbackResult(true, activeFwVersion, activePartition, inactiveFwVersion, true, true, false, false, "The aid does not support rollback requests and allowManualRollback is false. Cannot proceed.");
                }

                if (rollbackToUse == null && allowManualRollback)
                {
                    categorizedLogger.Warn($"The aid does not support any known DFU rollback mechanisms, but we " +
                                           $"are still allowed to attempt a manual rollback.");
                }
                
                var disconnectedEvent = new AsyncManualResetEvent();
                // activePartition from the probe is always First or Second, so otherPartition is
                // never null here and the .Value read below can't throw.
                var otherPartition = GetOtherRebootPartitionOrNull(activePartition);
                var bleConn = deviceConnection.AsBleDeviceConnection();
                EventHandler<BluetoothDeviceDisconnectedEventArgs> onDisconnected =
                    (sender, args) => disconnectedEvent.Set();

                // The handler is attached before the trigger so an immediate disconnect is not
                // missed. It is detached in the finally below.
                if (bleConn != null)
                {
                    bleConn.Disconnected += onDisconnected;
                }

                var usedDfuAgentRollbackFeature = false;
                try
                {
                    // This is equivalent to useManualRollbackFeature or no known request; either
                    // case reboots into the other partition instead of sending a DFU request.
                    if (!(supportsV2Rollback & !preferManualRollback) || rollbackToUse == null)
                    {
                        categorizedLogger.Warn($"Active partition is : {activePartition}, booting the inactive partition" +
                                               $" {otherPartition}. If the aid stops responding you'll" +
                                               $" need to power cycle it manually to recover it.");

                        await protocol.Services.Programming.Device.System.RebootV1.RebootAsync(BootMode.Normal,
                                otherPartition.Value)
                            .ConfigureAwait(false);

                        categorizedLogger.Info("Please wait, booting into other partition, if the aid stops " +
                                               "working power cycle it manually to recover...");
                    }
                    else
                    {
                        categorizedLogger.Warn($"Requesting rollback via DFU agent using request {rollbackToUse}.");

                        // start rollback via the DFU agent
                        await protocol.Services.Programming.Device.DeviceFirmwareUpdate.RequestV1
                            .RequestAsync(rollbackToUse.Value).ConfigureAwait(false);

                        // Set only after the request call returns, so the result reports the agent
                        // path only when the request was sent without an exception.
                        usedDfuAgentRollbackFeature = true;
                    }

                    // Marks the trigger as sent. This also stops the outer finally from exiting
                    // programming mode on a device that is now rebooting.
                    triggeredRollback = true;

                    try
                    {
                        // wait for the disconnect event (limited to 10s unless specified otherwise)
                        await disconnectedEvent.WaitAsync().WithTimeout(maxWaitForDisconnectAfterTriggeringRollback ?? TimeSpan.FromSeconds(10)).ConfigureAwait(false);
                    }
                    catch
                    {
                        // A missing disconnect is fatal only on BLE. On other connections the
                        // timeout is ignored, and the trigger is still reported as sent.
                        if (deviceConnection is IBleDeviceConnection)
                        {
                            categorizedLogger.Error($"Did not receive a disconnect event from BLE device {deviceConnection.DeviceAddress} " +
                                                    $"within the expected time after triggering the rollback.");
                            throw;
                        }
                    }
                }
                finally
                {
                    if (bleConn != null)
                        bleConn.Disconnected -= onDisconnected;
                }

                // Reports possible, attempted and triggered, and records the path used, so that
                // TryConfirmTargetImageAsync knows whether to check the agent state or the
                // partition.
                return new DfuRollbackResult(
                    true,
                    activeFwVersion,
                    activePartition,
                    inactiveFwVersion,
                    true,
                    true,
                    true,
                    usedDfuAgentRollbackFeature, 
                    $"Rollback initiated using {(usedDfuAgentRollbackFeature ? "DFU agent" : "manual partition switch")}.");
            }
            finally
            {
                // Programming mode is left only when this method entered it and nothing was
                // triggered. Examples are an early return for missing rollback requests, or an
                // exception before the trigger.
                if (enteredProgrammingModeSuccess && !triggeredRollback)
                    await protocol.Services.Programming.Device.ExitProgrammingModeAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Attempts to confirm the target image on the device after a rollback.
        /// </summary>
        /// <param name="protocol">The protocol object associated with the connection established afterwards.</param>
        /// <param name="rollbackAttemptProperties">The rollback properties object with information about the rollback, such as
        /// the active partition and the inactive partition version the aid had before the rollback.</param>
        /// <param name="logger">The categorized logger used to write status information to, which cannot be null.</param>
        /// <returns>Whether the device image on the aid is confirmed at the end of this method.</returns>
        /// <exception cref="Exception">If errors occur communicating with the device and such.</exception>
        public static async Task<bool> TryConfirmTargetImageAsync(IPiccoloProtocol protocol, DfuRollbackResult rollbackAttemptProperties,
            ICategorizedLogger logger)
        {
            #region Argument checks

            // Runs on a fresh connection after the reboot. It derives the expected partition from
            // the pre-rollback result and checks that the device got there. It then confirms
            // through the image confirmation component when the agent was used, or makes the
            // running partition the boot partition after a manual switch. A mismatch logs
            // exception data, reboots the device and returns false.
            protocol.ThrowIfNull(nameof(protocol));
            rollbackAttemptProperties.ThrowIfNull(nameof(rollbackAttemptProperties));
            logger.ThrowIfNull(nameof(logger));

            #endregion

            // The first tuple element is the inactive version. Only the state, error, active
            // partition and active version are used below.
            var (fwVersion, agentState, agentError, supportsV2Rollback, readInactiveFirmwareVersionSuccess,
                activePartition, activePartitionVersion) =
                await GetVersionsAndStateAsync(protocol).ConfigureAwait(false);

            var rebootPartitionGoalIfRolledBackManually = default(RebootPartitionsV1?);

            // After a manual rollback the device should run from the partition opposite the one
            // recorded before it. For example, a recorded ActivePartition of First gives a goal of
            // Second.
            if (!rollbackAttemptProperties.UsedDfuAgentRollbackFeature)
            {
                rebootPartitionGoalIfRolledBackManually = GetOtherRebootPartitionOrNull(rollbackAttemptProperties.ActivePartition);
                // A null goal here means the recorded partition was not First or Second, for
                // instance null, so a manual result can't be checked against it.
                if (rebootPartitionGoalIfRolledBackManually == null)
                {
                    logger.Error("ActivePartition is null, can't determine which partition to switch" +
                                            " to for a manual rollback.");
                    
                    throw new ArgumentNullException(nameof(rollbackAttemptProperties), "ActivePartition " +
                                                    "should not be null because the " +
                                                    "manual rollback strategy is being used.");
                }
            }

            // perform the confirm
            logger.Info($"Goal partition: {rebootPartitionGoalIfRolledBackManually?.ToString() ?? "N/A - Using DFU Agent rollback"}, Active partition: {activePartition}");

            var supportsConfirm =
                protocol.VirtualCommands.DfuAgentStatusReaderAndEventDecoder != null;

            var hearingAidExceptionService =
                ((IComponentContainer) protocol).GetComponent<IHearingAidExceptionService>();

            // The partition check runs for every manual rollback. It also runs for agent rollbacks
            // unless the agent reports Live_swap_done_09_09 or Rollback_timer_running_0c_12. For
            // an agent rollback the goal is null while the active partition never is, so any other
            // agent state takes the failure branch.
            if (rebootPartitionGoalIfRolledBackManually != null ||
                (agentState != DfuStatesV1.Live_swap_done_09_09 &&
                 agentState != DfuStatesV1.Rollback_timer_running_0c_12))
            {
                // For a manual rollback, a matching partition skips the failure branch. For
                // example, a goal of Second with the device now reporting Second goes on to
                // confirmation.
                if (activePartition != rebootPartitionGoalIfRolledBackManually)
                {
                    IHearingAidExceptionLog exceptionLog = null;
                    try
                    {
                        // The exception log is pulled only to enrich the failure message. A failed
                        // read rethrows, and RediscoverDeviceAndConfirmTargetImageAsync turns that
                        // into a false result.
                        exceptionLog = await hearingAidExceptionService.PullExceptionLogFromHearingAidAsync(false)
                            .ConfigureAwait(false);
                    }
                    catch (Exception e)
                    {
                        logger.Error("The aid is not in a state that allows the DFU to be acknowledged, " +
                                     $"and an exception occurred attempting to read the exception log: {e.Message}", e);

                        throw;
                    }

                    var exceptionLogText = exceptionLog.ExceptionLog?.AllExceptionRecordsToString();

                    // The builder is presized for both logs plus 150 characters for the summary
                    // line.
                    var sb = new StringBuilder((exceptionLogText?.Length ?? 0) +
                                               (exceptionLog.BleFaultLogAsABase64String?.Length ?? 0) + 150);
                    // Log sections are added only when there are exception records or a BLE fault
                    // log string.
                    if ((exceptionLog.ExceptionLog?.RecordsRead ?? 0) > 0 ||
                        exceptionLog.BleFaultLogAsABase64String != null)
                    {
                        sb.AppendLine(exceptionLogText ?? "No exception log frames.");
                        sb.AppendLine(exceptionLog.BleFaultLogAsABase64String ?? "No BLE fault log entries.");
                    }

                    sb.AppendLine(
                        $"Failed to roll back to target version {rollbackAttemptProperties.InactivePartitionVersion} on " +
                        $"inactive partition {(rebootPartitionGoalIfRolledBackManually?.ToString() ?? "N/A")}, " +
                        $"aid is in DFU state {agentState}" +
                        $" w/ error {agentError} on version {activePartitionVersion}, partition {activePartition}. Exception logs (if any) are above.");

                    logger.Warn(sb.ToString());
                    
                    // Reboots into the current active partition before returning false. The image
                    // is left unconfirmed.
                    await protocol.Services.Programming.Device.System.RebootV1.RebootAsync(BootMode.Normal, RebootPartitionsV1.ActivePartition)
                        .ConfigureAwait(false);
                    return false;
                }
            }

            // if the DFU agent was used, confirm the target image through it, otherwise make the current partition the boot partition.
            if (rebootPartitionGoalIfRolledBackManually == null)
            {
                // The inactive version recorded before the rollback is the image that the
                // confirmation component is asked to confirm.
                await ((IComponentContainer) protocol).GetComponent<IDeviceFirmwareUpdateImageConfirmation>()
                    .ConfirmTargetImageAsync(protocol, rollbackAttemptProperties.InactivePartitionVersion)
                    .ConfigureAwait(false);
            }
            else
            {
                // we are booted into the other partition, make it the boot partition.

                // enter programming mode
                var enteredProgrammingMode = false;
                // The same pattern as AttemptRollbackAsync: enter programming mode only when the
                // device is not already in it, and remember that this method entered it.
                if ((await protocol.Services.Programming.Device.GetStatusV1.GetStatusAsync()
                    .ConfigureAwait(false)).ProgrammingMode == false)
                {
                    if (!await protocol.Services.Programming.Device.EnterProgrammingModeAsync(true, false)
                        .ConfigureAwait(false))
                    {
                        logger.Error("Could not enter programming mode on the selected device to manually confirm " +
                                     "the boot partition. Rebooting, try again.");
                        await protocol.Services.Programming.Device.System.RebootV1.RebootAsync(BootMode.Normal,
                            RebootPartitionsV1.ActivePartition).ConfigureAwait(false);
                        return false;
                    }

                    enteredProgrammingMode = true;
                }

                // Any goal other than First maps to SecondPartition; here that can only be Second,
                // because a null goal takes the other branch.
                var target = rebootPartitionGoalIfRolledBackManually == RebootPartitionsV1.First
                    ? SetBootPartitionV1.FirstPartition
                    : SetBootPartitionV1.SecondPartition;

                await protocol.Services.Programming.Device.System.SetBootPartitionV1.SetBootPartitionAsync(
                    target).ConfigureAwait(false);

                // Programming mode is exited only when this method entered it, so a device that
                // was already in programming mode is left as it was.
                if (enteredProgrammingMode)
                    await protocol.Services.Programming.Device.ExitProgrammingModeAsync().ConfigureAwait(false);
            }

            logger.Info(
                $"Aid rolled back to {rollbackAttemptProperties.InactivePartitionVersion} successfully.");
            return true;
        }

        /// <summary>
        /// Returns the opposite of First or Second. Any other input, including null or
        /// ActivePartition, returns null.
        /// </summary>
        private static RebootPartitionsV1? GetOtherRebootPartitionOrNull(RebootPartitionsV1? rebootPartition)
        {
            switch (rebootPartition)
            {
                case RebootPartitionsV1.First:
                    return RebootPartitionsV1.Second;

                case RebootPartitionsV1.Second:
                    return RebootPartitionsV1.First;

                default:
                    return null;
            }
        }

        /// <summary>
        /// Rediscovers the device after the reboot and reconnects, repeating until the wait
        /// duration passes or the token is cancelled, and then confirms the target image on the new
        /// connection. Failures before a connection is established are retried; any failure after
        /// that ends the search with false. The connection is returned with a true result and
        /// disposed otherwise.
        /// </summary>
        private static async Task<(bool didRollbackAndConfirm, IDeviceConnection? confirmedItConnection)>
            RediscoverDeviceAndConfirmTargetImageAsync(
                IBleDeviceIdentity? bleDeviceIdentity,
                IProgrammerConnection programmerConnection,
                IProgrammableDevice programmableDevice,
                ICategorizedLogger logger,
                DfuRollbackResult rollbackAttemptProperties,
                TimeSpan? waitDurationForReconnectAfterRollback = null,
                CancellationToken cancellationToken = default)
        {
            // Null defaults to 60 seconds. A negative value combined with a token that can't be
            // cancelled is replaced by the same 60 seconds.
            waitDurationForReconnectAfterRollback ??= TimeSpan.FromSeconds(60);
            if (waitDurationForReconnectAfterRollback < TimeSpan.Zero)
            {
                if (!cancellationToken.CanBeCanceled)
                {
                    logger.Warn("waitDurationForReconnectAfterRollback was less than zero and the provided " +
                                           "token can't be cancelled, the default max wait will be used instead.");

                    waitDurationForReconnectAfterRollback = TimeSpan.FromSeconds(60);
                }
                else
                {
                    logger.Info("Since the max wait reconnect duration provided was negative, " +
                                "assuming the caller will cancel their token at some point if the" +
                                " device isn't found.");
                }
            }

            var waitStartTime = DateTimeOffset.UtcNow;
            uint attempts = 0;
            IDeviceConnection? deviceConnection = null;
            // Elapsed time is measured from waitStartTime and checked only before each attempt.
            // With the default 60 seconds, an attempt that starts at 59 seconds still runs to
            // completion.
            while (DateTimeOffset.UtcNow - waitStartTime < waitDurationForReconnectAfterRollback &&
                   !cancellationToken.IsCancellationRequested)
            {
                var connectedToAid = false;
                var didConfirmTarget = false;
                try
                {
                    if (programmerConnection is IBleProgrammerConnection ble)
                    {
                        // Without an identity resolving key the device can't be found by key, so
                        // the old programmable device is opened directly.
                        if (bleDeviceIdentity?.IdentityResolvingKey == null)
                        {
                            logger.Warn(
                                $"The IRK is null. We will not be able to discover the aid by IRK and the random " +
                                $"address will have changed. Connecting might not work.");
                            deviceConnection = await programmableDevice.OpenAsync().ConfigureAwait(false);
                        }
                        else
                        {
                            var potentialProgrammableDevice =
                                await ble.DiscoverBleDeviceAsync(bleDeviceIdentity!.IdentityResolvingKey,
                                    cancellationToken: cancellationToken).ConfigureAwait(false);
                            if (potentialProgrammableDevice != null)
                                deviceConnection =
                                    await potentialProgrammableDevice.OpenAsync().ConfigureAwait(false);
                            else
                            {
                                // An undiscovered device restarts the loop at once. The pace of
                                // retries on BLE is set by the discovery call itself.
                                continue; // didn't find it
                            }
                        }
                    }
                    else
                    {
                        deviceConnection = await programmableDevice.OpenAsync().ConfigureAwait(false);
                    }

                    logger.Info("Creating protocol after reconnecting to aid...");
                    var appId = await deviceConnection.IdentifyApplicationIdAsync().ConfigureAwait(false);

                    IPiccoloProtocol? protocol = null;
                    // The protocol is built as in ConnectAndGetProtocolAsync, except that the BLE
                    // variant is given no logger.
                    if (deviceConnection is IBleDeviceConnection bleDeviceConn)
                        protocol = await FirmwareProtocolFactory.Common.CreatePiccoloProtocolAsync(bleDeviceConn, appId,
                                ZenrovioBleUuids.PiccoloAccessPoint1CharacteristicUuid, false, null, null)
                            .ConfigureAwait(false);
                    else
                        protocol = await
                            FirmwareProtocolFactory.Common.CreatePiccoloProtocolAsync(
                                    deviceConnection as IWiredDeviceConnection, appId, null, logger)
                            .ConfigureAwait(false);

                    // The using disposes only the protocol when this iteration leaves the try
                    // block. The connection is handed back or disposed by the finally block.
                    using var protocolClone = protocol;
                    // From here on, a failure counts as a failed confirmation rather than a failed
                    // reconnect.
                    connectedToAid = true;

                    didConfirmTarget =
                        await TryConfirmTargetImageAsync(protocol, rollbackAttemptProperties, logger)
                            .ConfigureAwait(false);

                    // Returns on the first attempt that reaches the device, whether or not
                    // confirmation succeeded. A false confirmation is not retried.
                    return (didConfirmTarget, deviceConnection);
                }
                catch (Exception e)
                {
                    // Discovery, open, application id lookup or protocol creation failed, so the
                    // attempt is counted and retried.
                    if (!connectedToAid)
                    {
                        logger.Info($"Reconnect attempt {attempts + 1}: Couldn't discover/connect, " +
                                    $"{(DateTimeOffset.UtcNow - waitStartTime).TotalSeconds}s of " +
                                    $"{waitDurationForReconnectAfterRollback?.TotalSeconds}s elapsed.");

                        attempts++;
                        // Only non-BLE retries pause for 0.5 seconds, and that delay throws if the
                        // token is cancelled.
                        if (!(programmerConnection is IBleProgrammerConnection))
                            await Task.Delay(TimeSpan.FromSeconds(0.5), cancellationToken).ConfigureAwait(false);
                        continue;
                    }

                    logger.Error($"Caught {e.Message} attempting to confirm target firmware version " +
                                 $"{rollbackAttemptProperties.InactivePartitionVersion}, device needs to be " +
                                 $"processed manually.");

                    return (false, null);
                }
                finally
                {
                    // Every path without a confirmed target disposes the connection, including the
                    // false return above, so only a true result carries a usable connection.
                    if (!didConfirmTarget)
                    {
                        deviceConnection?.Dispose();
                    }
                }
            }

            // Reached when time runs out or the token is cancelled between attempts.
            return (false, null);
        }

        #endregion Public interfaces
    }
}
