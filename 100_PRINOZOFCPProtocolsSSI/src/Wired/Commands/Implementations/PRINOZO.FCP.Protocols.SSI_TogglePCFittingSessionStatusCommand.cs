/*
 * Switches the fitting session between default free access and PC by sending one byte, 0x09 by
 * default, as a slave command. It keeps its own record of the current session type, seeded on
 * first use from the base class's FittingSessionType. It sends nothing when a request matches that
 * record. After a send it updates the record and sets the PC status bit to match.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Programmers.Connection;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    public class TogglePCFittingSessionStatusCommand : FittingSessionStatusCommandBase
    {
        private readonly byte _enableFittingSessionCommandCode;
        [NeedsDependency]
        private readonly ICanExecuteSlaveCommand _connection;
        [NeedsDependency]
        private readonly ICategorizedLogger _logger;
        /// <summary>
        /// This is null until the first set call, and after that it holds the type most recently
        /// switched to.
        /// </summary>
        private FittingSessionType? _currentFittingSessionType;


        protected override IReadOnlyList<FittingSessionType> SupportedFittingSessionTypes { get; } =
            new List<FittingSessionType>
            {
                FittingSessionType.DefaultFreeAccess,
                FittingSessionType.PC
            };

        public TogglePCFittingSessionStatusCommand(byte commandCode = 0x09)
            : base(0x1000, null)
        {
            _enableFittingSessionCommandCode = commandCode;
        }

        /// <summary>
        /// The same byte is sent whichever type is requested, so comparing against the recorded
        /// type is the only thing that stops a repeated request from sending it again.
        /// </summary>
        protected override async Task InternalSetFittingSessionAsync(FittingSessionType fittingSessionType)
        {
            if (!_currentFittingSessionType.HasValue)
            {
                _currentFittingSessionType = FittingSessionType;
            }

            if (_currentFittingSessionType == fittingSessionType)
            {
                return;
            }

            await _connection.ExecuteSlaveCommandAsync(new[] {_enableFittingSessionCommandCode})
                .ConfigureAwait(continueOnCapturedContext: false);

            // The record is updated only after the send returns, so a send that throws leaves it
            // at the old type.
            _currentFittingSessionType = fittingSessionType;

            _logger.Debug(() => "Set Fitting Session Flag -> " + fittingSessionType);
            // The bit is set for PC and cleared for DefaultFreeAccess.
            SetStatusBit(DefaultPcStatusBit, fittingSessionType == FittingSessionType.PC);
        }
    }
}
