/*
 * Reads the user-interface status as a UserInterfaceStatusFlags value. The factory builds a
 * parameterless request, and the processor sends it and decodes the reply. The processor's task is
 * returned directly, without an async wrapper.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.UserInterface;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.UserInterface;
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.UserInterface
{
    /// <summary>
    ///     This class implements the command and response to Read User Interface status
    /// </summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.UserInterface.GetStatusV1 instead.", false)]
    public class UserInterfaceReadStatusCommand : IUserInterfaceReadStatusCommand
    {
        // Private declarations

        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor = null;

        /// <summary>
        /// Must be supplied before use, otherwise ReadUserInterfaceStatusAsync and the code
        /// properties throw NullReferenceException.
        /// </summary>
        [NeedsDependency]
        private readonly IUserInterfaceReadStatusCommandFactory _commandFactory = null;

        /// <summary>
        /// Internal FCP Command Code
        /// </summary>
        public byte CommandCode => _commandFactory.CommandCode;

        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        /// <inheritdoc/>
        public Task<UserInterfaceStatusFlags> ReadUserInterfaceStatusAsync()
        {
            var command = _commandFactory.CreateCommand();
            // Failures in CreateCommand are thrown synchronously, while failures in the processor
            // arrive through the returned task.
            return _commandProcessor.ExecuteCommandAsync(command);
        }
    }
}
