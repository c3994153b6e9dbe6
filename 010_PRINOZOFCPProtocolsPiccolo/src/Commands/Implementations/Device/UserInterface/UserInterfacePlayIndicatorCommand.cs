/*
 * Asks the device to play an indicator, identified by an int id and an int flags value, which the
 * factory turns into a command. The processor sends the command, and its reply is awaited but
 * discarded, so the task reports only completion or failure.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.UserInterface;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.UserInterface;
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.UserInterface
{
    /// <summary>
    ///     This class implements the command and response to Play an indicator
    /// </summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.UserInterface.ExecIndicatorV1 instead.", false)]
    public class UserInterfacePlayIndicatorCommand : IUserInterfacePlayIndicatorCommand
    {
        // Private declarations

        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor = null;

        /// <summary>
        /// Provides the command code, the capability bit and the command itself, and must be set
        /// before any call.
        /// </summary>
        [NeedsDependency]
        private readonly IUserInterfacePlayIndicatorCommandFactory _commandFactory = null;

        /// <summary>
        /// Internal FCP Command Code
        /// </summary>
        public byte CommandCode => _commandFactory.CommandCode;

        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        /// <inheritdoc/>
        public async Task PlayIndicatorAsync(int indicatorId, int flags)
        {
            // Both ints are handed to the factory unchecked, so any range limits are not enforced
            // in this class.
            var command = _commandFactory.CreateCommand(indicatorId, flags);
            await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }
    }
}
