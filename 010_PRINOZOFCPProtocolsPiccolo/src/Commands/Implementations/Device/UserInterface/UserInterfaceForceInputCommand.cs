/*
 * Forces one user-interface object's input state at the device. It builds a command from the
 * object id and the flag, then executes it through the injected processor. The response carries no
 * data.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.UserInterface;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.UserInterface;
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.UserInterface
{
    /// <inheritdoc cref="IUserInterfaceForceInputCommand"/>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.UserInterface.ForceInputV1 instead.")]
    public class UserInterfaceForceInputCommand : IUserInterfaceForceInputCommand
    {
        /// <inheritdoc/>
        public byte CommandCode
        {
            get
            {
                // Both properties pass the factory's values through, so they fail with
                // NullReferenceException while the factory field is unset.
                return _commandFactory.CommandCode;
            }
        }

        /// <inheritdoc/>
        public int CapabilityBitIndex
        {
            get
            {
                return _commandFactory.CapabilityBitIndex;
            }
        }

        /// <inheritdoc/>
        public async Task ForceUserInterfaceInputAsync(int userInterfaceObjectID, bool forceActive)
        {
            // userInterfaceObjectID and forceActive go to the factory as given, and this method
            // applies no check to the id.
            IPiccoloCommand<INullResponse> command = _commandFactory.CreateCommand(userInterfaceObjectID, forceActive);

            // Awaiting lets any processor failure reach the caller, while the INullResponse result
            // itself is discarded.
            await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }

        /// <summary>
        /// Command processor that provides command execution.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor = default(IPiccoloCommandProcessor);

        /// <summary>
        /// Command factory.
        /// </summary>
        [NeedsDependency]
        private readonly IUserInterfaceForceInputCommandFactory _commandFactory = default(IUserInterfaceForceInputCommandFactory);
    }
}
