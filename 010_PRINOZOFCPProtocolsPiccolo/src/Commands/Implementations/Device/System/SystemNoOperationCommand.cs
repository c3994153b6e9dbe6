/*
 * Sends a no-operation command to the device and waits for the processor to finish. The factory
 * builds the parameterless command and the processor sends it. No reply value is returned, so the
 * task reports only success or an exception from the processor.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.System;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.System;
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.System
{
    /// <summary>
    ///     This class implements the command and response to execute the no operation command in a Tandem aid
    /// </summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.NoOpV1 instead.", false)]
    public class SystemNoOperationCommand : ISystemNoOperationCommand
    {
        // Private declarations

        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor = null;

        /// <summary>
        /// Left null in this class, so it must be supplied before the method or the code properties
        /// are used.
        /// </summary>
        [NeedsDependency]
        private readonly ISystemNoOperationCommandFactory _commandFactory = null;

        /// <summary>
        /// Internal FCP Command Code
        /// </summary>
        public byte CommandCode => _commandFactory.CommandCode;

        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        /// <inheritdoc/>
        public async Task RunNoOperationCommandAsync()
        {
            var command = _commandFactory.CreateCommand();
            // The await ties the returned task to the processor's, so its failures propagate to
            // the caller.
            await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }
    }
}
