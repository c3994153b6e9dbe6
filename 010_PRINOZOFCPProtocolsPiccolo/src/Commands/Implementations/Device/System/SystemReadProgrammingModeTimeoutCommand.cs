/*
 * Reads the device's two timeout values as a named tuple: a programming mode timeout and a long
 * mode timeout. The factory builds the request, and the processor decodes the reply into the two
 * TimeSpans, which are returned unchanged.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.System;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.System;
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.System
{
    /// <summary>
    ///     This class implements the command and response to read the reprogrammable timeout values
    /// </summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.GetProgrammingModeTimeoutV1 instead.", false)]
    public class SystemReadProgrammingModeTimeoutCommand : ISystemReadProgrammingModeTimeoutCommand
    {
        // Private declarations

        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor = null;

        /// <summary>
        /// Must be supplied before use, because nothing in this class assigns it.
        /// </summary>
        [NeedsDependency]
        private readonly ISystemReadProgrammingModeTimeoutCommandFactory _commandFactory = null;

        /// <summary>
        /// Internal FCP Command Code
        /// </summary>
        public byte CommandCode => _commandFactory.CommandCode;

        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        /// <inheritdoc/>
        public async Task<(TimeSpan ProgrammingModeTimeout, TimeSpan LongModeTimeout)> ReadProgrammingModeTimeoutAsync()
        {
            var command = _commandFactory.CreateCommand();
            // The tuple's element names come from the method signature, so callers read
            // ProgrammingModeTimeout and LongModeTimeout by name rather than by position.
            return await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }
    }
}
