/*
 * Reads the raw state bytes of one user-interface control, chosen by a UserInterfaceControl value.
 * The factory builds the command for that control, and the processor sends it and returns the
 * decoded byte array unchanged.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.UserInterface;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.UserInterface;
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.UserInterface
{
    /// <summary>
    ///     This class implements the command and response to Read User Interface control state
    /// </summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.UserInterface.GetControlStateV1 instead.", false)]
    public class UserInterfaceReadControlStateCommand : IUserInterfaceReadControlStateCommand
    {
        // Private declarations

        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor = null;

        /// <summary>
        /// Provides the per-control command and its code and capability bit, and must be set before
        /// any call.
        /// </summary>
        [NeedsDependency]
        private readonly IUserInterfaceReadControlStateCommandFactory _commandFactory = null;

        /// <summary>
        /// Internal FCP Command Code
        /// </summary>
        public byte CommandCode => _commandFactory.CommandCode;

        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        /// <inheritdoc/>
        public async Task<byte[]> ReadUserInterfaceControlStateAsync(UserInterfaceControl controlObjectId)
        {
            // The control value is passed to the factory as is, and this class does not check it
            // against the defined members.
            var command = _commandFactory.CreateCommand(controlObjectId);
            return await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }
    }
}
