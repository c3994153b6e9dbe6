/*
 * Sends the reboot command to the device, then either disposes the current connection or pauses
 * while the device powers back up. The constructor flag fixes which of the two happens for each
 * instance, and the reboot command, connection and logger arrive as framework dependencies.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Protocols.Commands;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.UpdateSteps {
    /// <summary>Handles rebooting of the device.</summary>
    public class DeviceRebootStep : FirmwareUpdateStepBase {
        /// <summary>
        /// The pause is used only when the connection is kept; TimeSpan.FromSeconds turns this
        /// value into a five-second wait.
        /// </summary>
        private const int _powerOnDelayInSeconds = 5;
        private readonly bool _disposeConnection;
        private readonly IDelayService _delayService;

        [NeedsDependency]
        private readonly IRebootCommand _rebootCommand;

        [NeedsDependency]
        private readonly IDeviceConnection _deviceConnection;

        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        /// <summary>Initializes a <see cref="DeviceRebootStep"/>.</summary>
        /// <param name="disposeConnection">If <c>true</c> the current device connection will be disposed.</param>
        /// <param name="delayService">Delayservice, if required.</param>
        public DeviceRebootStep(bool disposeConnection, IDelayService delayService = null) {
            _disposeConnection = disposeConnection;
            // When no delay service is passed, the shared DelayService.Common performs the wait.
            _delayService = delayService ?? DelayService.Common;
        }

        public override bool CanBeSkippedOnRecovery { get; } = true;

        public override FirmwareUpdateProgress? Progress { get; } = FirmwareUpdateProgress.Rebooting;

        public override async Task ExecuteStepAsync(IFirmwareUpdateState updateState) {
            await _rebootCommand.RebootDeviceAsync().ConfigureAwait(false);
            // When the connection is disposed the step does not wait at all; it returns as soon as
            // the connection has been disposed.
            if (_disposeConnection) {
                _logger.Debug("Disposing connection");
                _deviceConnection.Dispose();
            } else {
                _logger.Debug(FormattableString.Invariant($"Waiting {_powerOnDelayInSeconds} seconds for device reboot"));
                await _delayService.DelayAsync(TimeSpan.FromSeconds(_powerOnDelayInSeconds)).ConfigureAwait(false);
            }
        }
    }
}
