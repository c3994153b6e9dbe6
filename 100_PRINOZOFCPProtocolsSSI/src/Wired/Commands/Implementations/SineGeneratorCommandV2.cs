using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Protocols.SSI;
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Logging;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    /// <summary>
    /// Implementation of <see cref="ISineGeneratorActiveStatusToggle"/> that uses a
    /// general purpose buffer request to start and stop sine generation.
    /// </summary>
    public class SineGeneratorCommandV2 : ISineGeneratorActiveStatusToggle, ICapabilityDependentCommand
    {
        private const byte StartSineGeneratorCommandCode = 0x0B;
        private const byte StopSineGeneratorCommandCode = 0x10;
        private readonly int _expectedLengthOfStopSineResponse;
        private readonly byte _startSineGeneratorCommandCode;
        private readonly byte _stopSineGeneratorCommandCode;

        /// <summary>
        /// Initializes a new instance of the <see cref="SineGeneratorCommandV2"/> class.
        /// </summary>
        /// <remarks>
        /// Keep in mind, this protocol information is not exposed by the SSI documentation
        /// and is only for internal use.
        /// </remarks>
        /// <param name="expectStopSineResponse">Indicates whether the non compliant device being communicated to is configured
        /// to return a two byte status response to the 'StopSine' command.</param>
        /// <param name="startCommandCode">The start sine wave command code. Defaults to 0x0B.</param>
        /// <param name="stopCommandCode">The stop sine wave command code. Defaults to 0x10.</param>
        public SineGeneratorCommandV2(bool expectStopSineResponse, byte startCommandCode = StartSineGeneratorCommandCode, byte stopCommandCode = StopSineGeneratorCommandCode)
        {
            // Either 2 bytes or none; no other response length is supported.
            _expectedLengthOfStopSineResponse = expectStopSineResponse ? 2 : 0;
            _startSineGeneratorCommandCode = startCommandCode;
            _stopSineGeneratorCommandCode = stopCommandCode;
        }

        /// <inheritdoc />
        public bool IsCommandAvailableForCapabilities(HashSet<Capability> capabilities) => capabilities.Contains(Capability.ToggleSine);

        /// <inheritdoc />
        public bool IsSineGeneratorActive
        {
            get
            {
                // Refreshing first makes the busy flag current. The generator counts as active
                // only if it was started here and the device still reports busy, so a tone that
                // has ended reads as false.
                _refreshStatusCommand.RefreshStatus();
                return _isSineGeneratorStarted && _busyStatus.IsBusy;
            }
            set
            {
                if (value)
                {
                    // Start uses a slave command with no response expected; stop uses the general
                    // purpose buffer.
                    _slaveCommandExecutor.ExecuteSlaveCommand(new byte[] { _startSineGeneratorCommandCode }, false);
                }
                else
                {
                    // With expectStopSineResponse false the expected length is 0, so an empty
                    // response leaves the status buffer as it was.
                    var stopResponse = _immediateCommandExecutor.ExchangeFromGeneralPurposeBuffer(new byte[] { _stopSineGeneratorCommandCode }, _expectedLengthOfStopSineResponse);
                    if (stopResponse.Any())
                    {
                        // The two-byte stop response is loaded into the status buffer, so later
                        // status reads reflect it.
                        _statusBuffer.SetBufferState(stopResponse);
                    }
                }

                // Set after the command; if the command throws, the flag keeps its old value.
                _isSineGeneratorStarted = value;
                _logger.Debug("Set Sine Generator Active -> {0}", value);
            }
        }

        #region Dependencies
        [NeedsDependency]
        private readonly IGeneralPurposeBufferExchange _immediateCommandExecutor;
        [NeedsDependency]
        private readonly ICanExecuteSlaveCommand _slaveCommandExecutor;
        [NeedsDependency]
        private readonly IBusyStatus _busyStatus;
        [NeedsDependency]
        private readonly IStatusBuffer _statusBuffer;
        [NeedsDependency]
        private readonly ICategorizedLogger _logger;
        [NeedsDependency]
        private readonly IRefreshStatusCommand _refreshStatusCommand;
        #endregion

        private bool _isSineGeneratorStarted;
    }
}
