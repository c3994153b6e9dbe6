/*
 * Confirms a newly installed firmware image on one device or on a pair of devices after a firmware
 * update. Both public entry points pass their protocols to one locked routine. That routine first
 * checks every device concurrently, reading its DFU agent state and its running firmware version.
 * Only after every check passes does it send confirmation commands, one device at a time. A device
 * whose update failed, or which runs a version other than the target, aborts the whole batch
 * before any device is confirmed. A device already on the target version with no active update is
 * skipped rather than confirmed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.AFS;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using Nito.AsyncEx;

namespace PRINOZO.FCP.Protocols.Piccolo
{
    public class DeviceFirmwareUpdateImageConfirmation : IDeviceFirmwareUpdateImageConfirmation
    {
        private readonly ICategorizedLogger _logger;
        /// <summary>
        /// Serializes confirmations through this instance: a second call waits until the first has
        /// finished checking and confirming its devices, so two batches never interleave their
        /// commands.
        /// </summary>
        private readonly AsyncLock _confirmationLock = new AsyncLock();

        public DeviceFirmwareUpdateImageConfirmation(ICategorizedLogger logger)
        {
            // ThrowIfNull returns the checked value, so the null check and the assignment happen
            // in one step.
            _logger = logger.ThrowIfNull(nameof(logger));
        }

        public async Task ConfirmPairedTargetImagesAsync(IProtocol deviceOneTargetVersionProtocol, IProtocol deviceTwoTargetVersionProtocol, FirmwareVersion targetFirmwareVersion)
        {
            _logger.Info($"{nameof(ConfirmPairedTargetImagesAsync)} called for update package target version {targetFirmwareVersion}");

            deviceOneTargetVersionProtocol.ThrowIfNull(nameof(deviceOneTargetVersionProtocol));
            deviceTwoTargetVersionProtocol.ThrowIfNull(nameof(deviceTwoTargetVersionProtocol));
            targetFirmwareVersion.ThrowIfNull(nameof(targetFirmwareVersion));

            // Interface types cannot overload ==, so this is a reference comparison: it rejects
            // only the very same instance being passed for both sides.
            if (deviceOneTargetVersionProtocol == deviceTwoTargetVersionProtocol)
            {
                _logger.Error($"The same protocol instance was passed in to both deviceOneTargetVersionProtocol and deviceTwoTargetVersionProtocol");
                throw new ArgumentException($"The same protocol instance was passed in to both deviceOneTargetVersionProtocol and deviceTwoTargetVersionProtocol", nameof(deviceOneTargetVersionProtocol));
            }
            await ValidateAndPossiblyConfirmOneOrMoreDevicesAsync(targetFirmwareVersion, deviceOneTargetVersionProtocol, deviceTwoTargetVersionProtocol).ConfigureAwait(false);
        }

        public async Task ConfirmTargetImageAsync(IProtocol newTargetVersionProtocol, FirmwareVersion targetFirmwareVersion)
        {
            _logger.Info($"{nameof(ConfirmTargetImageAsync)} called for update package target version {targetFirmwareVersion}");

            newTargetVersionProtocol.ThrowIfNull(nameof(newTargetVersionProtocol));
            targetFirmwareVersion.ThrowIfNull(nameof(targetFirmwareVersion));

            await ValidateAndPossiblyConfirmOneOrMoreDevicesAsync(targetFirmwareVersion, newTargetVersionProtocol).ConfigureAwait(false);
        }

        /// <summary>
        /// The params order fixes device numbering: the first protocol becomes device 1 and the
        /// second becomes device 2, both in checks and in log messages.
        /// </summary>
        private async Task ValidateAndPossiblyConfirmOneOrMoreDevicesAsync(FirmwareVersion targetFirmwareVersion, params IProtocol[] newTargetVersionProtocols)
        {
            using (await _confirmationLock.LockAsync().ConfigureAwait(false))
            {
                var devices = GetConfirmStateObjectsForProtocols(targetFirmwareVersion, newTargetVersionProtocols);
                await CheckDeviceConfirmationStatesAndConfirmIfNeededAsync(devices, targetFirmwareVersion).ConfigureAwait(false);
            }
        }

        private IReadOnlyCollection<ConfirmImageState> GetConfirmStateObjectsForProtocols(FirmwareVersion targetFirmwareVersion, IProtocol[] protocols)
        {
            // Device numbers are 1-based. For two protocols, Range(1, 2) yields 1 and 2, mapped to
            // protocols[0] and protocols[1]. Calling the async check starts it immediately, so the
            // checks for all devices run concurrently rather than one after another.
            return Enumerable.Range(1, protocols.Length).Select(x => new ConfirmImageState
            {
                DeviceNumber = x,
                DeviceProtocol = protocols[x - 1],
                ValidateIsReadyTask = GetCanDeviceConfirmTargetImageAsync(protocols[x - 1], targetFirmwareVersion, x)
            }).AsReadOnlyCollection();
        }

        private async Task CheckDeviceConfirmationStatesAndConfirmIfNeededAsync(IReadOnlyCollection<ConfirmImageState> devicesToCheckAndConfirm, FirmwareVersion targetFirmwareVersion)
        {
            // Every check finishes before anything else happens. An exception from any device's
            // check therefore surfaces here, before any device has been sent a confirmation
            // command.
            await Task.WhenAll(devicesToCheckAndConfirm.Select(x => x.ValidateIsReadyTask)).ConfigureAwait(false);

            var devicesToSendTheConfirmationRequestCommandTo = new HashSet<int>();
            foreach (var eachDeviceConfirmState in devicesToCheckAndConfirm)
            {
                var deviceNumber = eachDeviceConfirmState.DeviceNumber;
                // The task has already completed, so awaiting it again just returns its stored
                // result without re-running the check.
                var (canConfirm, currentFirmwareVersion) = await eachDeviceConfirmState.ValidateIsReadyTask.ConfigureAwait(false);

                // canConfirm is false for a device that is not mid-update. That is accepted only
                // when the device already runs the target version; otherwise the whole batch is
                // refused so the pair never ends up on mismatched firmware.
                if (!canConfirm)
                {
                    if (!currentFirmwareVersion.Equals(targetFirmwareVersion))
                    {
                        _logger.Error($"A device {deviceNumber} is not in an active DFU attempt and is not running matching firmware version {targetFirmwareVersion}. Device {deviceNumber} will not confirm the target firmware {targetFirmwareVersion}.");
                        throw new InvalidOperationException($"Device {deviceNumber} is not performing a DFU to {targetFirmwareVersion}; the sides will not be confirmed to prevent mismatched firmware on the pair.");
                    }
                    else
                    {
                        _logger.Info($"Device {deviceNumber} is already running the target firmware {targetFirmwareVersion} and is not in an active DFU attempt.");
                    }
                }
                else
                {
                    devicesToSendTheConfirmationRequestCommandTo.Add(eachDeviceConfirmState.DeviceNumber);
                }
            }

            // Confirmations are sent one device at a time, each awaited before the next. The
            // HashSet only filters which devices receive one.
            foreach (var eachDevice in devicesToCheckAndConfirm.Where(x => devicesToSendTheConfirmationRequestCommandTo.Contains(x.DeviceNumber)))
            {
                _logger.Info($"Attempting to confirm target firmware {targetFirmwareVersion} on device {eachDevice.DeviceNumber}.");
                try
                {
                    // A protocol that is not an IPiccoloProtocol becomes null through this cast
                    // and is rejected inside ConfirmImageAsync.
                    await ConfirmImageAsync(eachDevice.DeviceProtocol as IPiccoloProtocol, eachDevice.DeviceNumber, targetFirmwareVersion).ConfigureAwait(false);
                }
                catch
                {
                    // The log lists every other device number in the batch. The exception is then
                    // rethrown unchanged, so devices later in the loop are never sent their
                    // confirmation.
                    var remainingDeviceNumbersNotConfirmed = devicesToCheckAndConfirm.Where(dev => dev.DeviceNumber != eachDevice.DeviceNumber).Select(x => (byte)x.DeviceNumber);
                    _logger.Warn($"Device {eachDevice.DeviceNumber} threw an exception attempting confirmation. The remaining devices {remainingDeviceNumbersNotConfirmed.ToHexString(" ")} will not be confirmed.");
                    throw;
                }
            }
        }

        /// <summary>
        /// Sends a parameter-set command followed by the DFU acknowledge-update request, as one
        /// batch through the protocol's command processor. It throws unless the DFU error result is
        /// NoError. Both commands and the processor are checked for availability first, so nothing
        /// is sent if any of them is missing.
        /// </summary>
        private async Task ConfirmImageAsync(IPiccoloProtocol protocol, int deviceNumber, FirmwareVersion targetFirmwareVersion)
        {
            // Checked before any command lookup, since every lookup below dereferences the
            // protocol.
            if (protocol == null)
            {
                _logger.Error("The protocol provided to DeviceFirmwareUpdateImageConfirmation was not a Piccolo protocol.");
                throw new InvalidOperationException("The protocol provided to DeviceFirmwareUpdateImageConfirmation was not a Piccolo protocol.");
            }

            var dfuCommand = protocol.Services?.Programming?.Device?.DeviceFirmwareUpdate?.RequestV1;
            var piccoloCommandProcessor = protocol.GetComponent<IPiccoloCommandProcessor>();
            var setBatteryStepCommand = protocol.Services?.Programming?.Lpi?.SetParameterByIdV1;

            if (dfuCommand?.IsSupported != true)
            {
                _logger.Error("Piccolo command IDfuRequestV1Command was not available.");
                throw new InvalidOperationException("Piccolo command IDfuRequestV1Command was not available.");
            }
            if (setBatteryStepCommand?.IsSupported != true)
            {
                _logger.Error("Piccolo command ILpiSetParameterByIdV1Command was not available.");
                throw new InvalidOperationException("Piccolo command ILpiSetParameterByIdV1Command was not available.");
            }
            if (piccoloCommandProcessor == null)
            {
                _logger.Error("A IPiccoloCommandProcessor was not available as a component of the protocol.");
                throw new InvalidOperationException("A IPiccoloCommandProcessor was not available as a component of the protocol.");
            }

            // Read again without null-conditionals; the IsSupported checks above can only pass if
            // every step of these paths is non-null.
            var dfuRequestCommand = protocol.Services.Programming.Device.DeviceFirmwareUpdate.RequestV1;
            var setBatteryLevelStepSizeCommand = protocol.Services.Programming.Lpi.SetParameterByIdV1;

            _logger.Info($"Attempting to confirm target firmware version {targetFirmwareVersion} and set BatteryLevelStepSize to 1 for device {deviceNumber}.");

            // According to the log message above, this sets BatteryLevelStepSize to 1. It is sent
            // ahead of the confirmation in the same batch.
            var setParameterCommand = setBatteryLevelStepSizeCommand.CreateSetParameterByIdAsUIntCommand(0x0C, 0x0493, 1);

            var confirmCommand = dfuRequestCommand.CreateCommand(DfuRequestsV1.AcknowledgeUpdate);

            // The second type argument types the result checked below. Any value other than
            // DfuErrors.NoError means the device refused the confirmation.
            var response = await piccoloCommandProcessor.ExecuteCommandsAsync<INullResponse, DfuErrors>(setParameterCommand, confirmCommand).ConfigureAwait(false);

            if (response.Item2 != DfuErrors.NoError)
            {
                _logger.Error($"Received DFU agent error code {response.Item2} from device {deviceNumber}; confirmation of the target firmware version failed.");
                throw new InvalidOperationException($"Device {deviceNumber} returned an error code attempting to confirm image: {response.Item2}");
            }

            _logger.Info($"Device {deviceNumber} updated to and confirmed version {targetFirmwareVersion}");
        }

        /// <summary>
        /// Reads the device's DFU agent state and its running firmware version, and decides whether
        /// the device should be sent a confirmation. It returns true only while the agent reports
        /// ReconnectingTarget or ReconnectingSource, and false for AwaitingTransfer, UpdateComplete
        /// or RollbackComplete. It throws for any other state, for a version mismatch, and for
        /// UpdateFailed.
        /// </summary>
        private async Task<(bool canConfirmImage, FirmwareVersion currentFirmwareVersion)> GetCanDeviceConfirmTargetImageAsync(IProtocol newTargetVersionProtocol, FirmwareVersion targetFirmwareVersion, int deviceNumber)
        {
            newTargetVersionProtocol.ThrowIfNull(nameof(newTargetVersionProtocol));

            // The pattern variable is used only for the DFU request support check below; the rest
            // of the method works through the converted piccoloProtocol.
            if (!(newTargetVersionProtocol is IPiccoloProtocol protocol))
            {
                throw new InvalidOperationException($"{nameof(ConfirmTargetImageAsync)} requires a Piccolo protocol, {nameof(newTargetVersionProtocol)} was not a Piccolo protocol.");
            }

            var piccoloProtocol = ProtocolExtensions.AsPiccoloProtocol(newTargetVersionProtocol);
            var logCommand = piccoloProtocol.VirtualCommands.DfuAgentStatusReaderAndEventDecoder;
            var firmwareVersionCommand = piccoloProtocol.Services.Programming.Device.GetFirmwareVersionV1;
            var readLogCommand = piccoloProtocol.Services.Programming.Afs.ReadLogV1;

            var readExceptionCommandV2 = piccoloProtocol.Services.Programming.Device.GetExceptionV2;
            var readExceptionCommandV1 = piccoloProtocol.Services.Programming.Device.GetExceptionV1;

            // Only the DFU request, the status reader and the version command are required. The
            // exception and log readers are optional diagnostics used further down.
            if (protocol.Services?.Programming?.Device?.DeviceFirmwareUpdate?.RequestV1?.IsSupported != true || logCommand == null || firmwareVersionCommand == null)
            {
                _logger.Error($"The protocol provided to ConfirmTargetImageAsync does not contain the required components {nameof(IDfuRequestV1Command)}, {nameof(IDfuRequestV1Command)}," +
                              $"{nameof(IFirmwareVersionCommand)}. The target version {targetFirmwareVersion} cannot be confirmed.");
                throw new InvalidOperationException("The protocol provided to ConfirmTargetImageAsync does not contain the required DFU command components to confirm the image.");
            }

            var dfuStatus = await logCommand.GetDeviceFirmwareUpgradeStatusAsync().ConfigureAwait(false);
            var currentFirmwareVersion = await firmwareVersionCommand.GetFirmwareVersionAsync(true).ConfigureAwait(false);

            // Example: with target 2.0, a device running 1.9 in ReconnectingTarget fails here. A
            // device running 2.0 but in UpdateFailed also fails here. In both cases diagnostics
            // are logged before the throw.
            if (!currentFirmwareVersion.Equals(targetFirmwareVersion) || dfuStatus.State == DfuStatesV1.UpdateFailed)
            {
                _logger.Error($"Cannot confirm the target firmware version {targetFirmwareVersion} on the device {deviceNumber} currently running {currentFirmwareVersion}");
                _logger.Error($"Device {deviceNumber} DFU Agent State: {dfuStatus.State}, Error code: {dfuStatus.Error}");

                // The V2 exception reader is preferred, and V1 is used only when V2 is
                // unsupported. If neither is supported, no exception is read.
                if (readExceptionCommandV2.IsSupported)
                {
                    var exceptionResponse = await readExceptionCommandV2.GetExceptionAsync().ConfigureAwait(false);
                    _logger.Error($"Exception read from device {deviceNumber}: {exceptionResponse}");
                }
                else if (readExceptionCommandV1.IsSupported)
                {
                    var exceptionResponse = await readExceptionCommandV1.GetExceptionAsync().ConfigureAwait(false);
                    _logger.Error($"Exception read from device {deviceNumber}: {exceptionResponse}");
                }

                if (readLogCommand != null)
                {
                    _logger.Info($"Device {deviceNumber} Reading the AFS exception log.");
                    // Each record becomes one line holding its index and its data bytes. The
                    // builder's capacity is only an initial estimate of 16 characters per record.
                    var logRecords = await readLogCommand.ReadLogAsync(LogFileIds.Exception, 0, 0).ConfigureAwait(false);
                    var recordDump = new StringBuilder(logRecords.LogRecords.Count * 16);
                    foreach (var lr in logRecords.LogRecords)
                    {
                        recordDump.AppendLine($"{lr.Index}:{lr.Data.ToHexString(" ")}");
                    }
                    _logger.Warn(recordDump.ToString());
                }

                // Equal versions mean the failure came from the UpdateFailed state, so the DFU
                // agent is blamed. Otherwise the device is not running the target image.
                var reason = targetFirmwareVersion.Equals(currentFirmwareVersion) ? "an error in the DFU agent" : "a failure to start the target image";
                throw new InvalidOperationException($"Cannot confirm the target firmware version {targetFirmwareVersion} on the device {deviceNumber} currently running {currentFirmwareVersion} due to {reason}");
            }

            _logger.Info($"Current DFU agent state for device {deviceNumber}: {dfuStatus.State}");

            // Reaching this point means the device runs the target version. These two reconnecting
            // states are the only ones that lead to a confirmation command.
            if (dfuStatus.State == DfuStatesV1.ReconnectingTarget || dfuStatus.State == DfuStatesV1.ReconnectingSource)
            {
                return (true, currentFirmwareVersion);
            }
            else if (dfuStatus.State == DfuStatesV1.AwaitingTransfer || dfuStatus.State == DfuStatesV1.UpdateComplete || dfuStatus.State == DfuStatesV1.RollbackComplete)
            {
                // Not mid-update but already on the target version, so the caller skips
                // confirmation for this device.
                return (false, currentFirmwareVersion);
            }

            // Any other state is treated as unsafe to confirm. Because the checks all run before
            // any confirmation, this prevents confirmation on every device in the batch.
            throw new InvalidOperationException($"The device {deviceNumber} is not in a state which allows confirming the target firmware version, state: {dfuStatus.State}");
        }

        /// <summary>
        /// Per-device record tying the 1-based device number to its protocol and to its
        /// already-started readiness check task. The task's result is awaited twice during a batch:
        /// once inside Task.WhenAll and once individually.
        /// </summary>
        private class ConfirmImageState
        {
            public int DeviceNumber { get; set; }
            public IProtocol DeviceProtocol { get; set; }
            public Task<(bool, FirmwareVersion)> ValidateIsReadyTask { get; set; }
        }
    }
}
