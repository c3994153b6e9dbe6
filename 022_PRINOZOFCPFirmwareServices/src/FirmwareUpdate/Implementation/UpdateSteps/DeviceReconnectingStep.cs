using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.FwiFile;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps {
    /// <summary>
    /// Attempts to reconnect to a newly power-cycled device.
    /// </summary>
    public class DeviceReconnectingStep : FirmwareUpdateStepBase {
        private readonly bool _useRecoveryAddress;

        [NeedsDependency]
        private readonly IFirmwareImageConditions _imageConditions;

        [NeedsDependency]
        private readonly IProxyDeviceConnectionProvider _proxyConnectionProvider;

        [NeedsDependency(Required = false)]
        private readonly IAutoExecuteEnabledStatusToggle _autoExecuteEnabledStatusToggle;

        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// Initializes a <see cref="DeviceReconnectingStep" />.
        /// </summary>
        /// <param name="useRecoveryAddress">Should the recovery device
        /// address or the main device address be used.</param>
        public DeviceReconnectingStep(bool useRecoveryAddress = false) {
            _useRecoveryAddress = useRecoveryAddress;
        }

        public override bool CanBeSkippedOnRecovery { get; } = true;

        public override FirmwareUpdateProgress? Progress { get; } = FirmwareUpdateProgress.Reconnecting;

        public override async Task ExecuteStepAsync(IFirmwareUpdateState updateState) {
            // The recovery address is used when reconnecting to the recovery radio image that was
            // activated before the reboot.
            var networkLocation = _useRecoveryAddress
                ? updateState.RecoveryDeviceAddress
                : updateState.MainDeviceAddress;

            _logger.Debug(FormattableString.Invariant($"Attempting to discover device at address {networkLocation}"));

            var discoveredDevice = await updateState.ProgrammerConnection.DiscoverDeviceAsync(networkLocation).ConfigureAwait(false);

            _logger.Debug("Opening programmable device...");
            // The newly opened connection replaces the active one behind the proxy, so components
            // holding the proxy talk to the rebooted device without being re-created.
            var connection = discoveredDevice.Open();

            _logger.Debug("Replacing active connection...");
            _proxyConnectionProvider.Connection.ReplaceActiveConnection(connection);

            // the on-device firmware image descriptions are no longer correct after the update,
            // so the cached conditions are cleared and recalculated when next needed
            _imageConditions.ClearCachedConditions();

            // The toggle is an optional dependency, so devices without it skip re-enabling auto
            // execute.
            if (_autoExecuteEnabledStatusToggle != null) {
                // Re-enable auto execute where the device supports toggling it
                await _autoExecuteEnabledStatusToggle.SetAutoExecuteEnabledAsync(true).ConfigureAwait(false);
            }
        }
    }
}
