/*
 * Sends the device a user-interface no-op command, which takes no arguments and returns no data.
 * The injected factory builds it and the injected processor runs it.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.UserInterface;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.UserInterface;
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.UserInterface
{
    /// <inheritdoc cref="IUserInterfaceNoOperationCommand"/>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.UserInterface.NoOpV1 instead.")]
    public class UserInterfaceNoOperationCommand : IUserInterfaceNoOperationCommand
    {
        /// <inheritdoc/>
        public byte CommandCode
        {
            get
            {
                // This value is delegated to the factory on every read and is not cached here.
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
        public async Task RunUserInterfaceNoOperationCommandAsync()
        {
            // With no inputs to check, any failure comes from the factory or the processor.
            // Because the method is async, it reaches the caller through the returned task.
            IPiccoloCommand<INullResponse> command = _commandFactory.CreateCommand();

            // Completion of this task means the processor's execution finished, and the response
            // is discarded.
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
        private readonly IUserInterfaceNoOperationCommandFactory _commandFactory = default(IUserInterfaceNoOperationCommandFactory);
    }
}
