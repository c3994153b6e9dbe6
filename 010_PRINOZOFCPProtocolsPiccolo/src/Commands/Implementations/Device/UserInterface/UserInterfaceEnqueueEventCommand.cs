/*
 * Posts one user-interface event to the device. The event id and control flags go into a
 * factory-built command, which the injected processor then runs. Nothing comes back beyond
 * completion, because the response type is INullResponse and the awaited result is dropped. The
 * command code and capability bit index are passed through from the same factory.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.UserInterface;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.UserInterface;
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.UserInterface
{
    /// <inheritdoc cref="IUserInterfaceEnqueueEventCommand"/>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.UserInterface.PostEventV1 instead.")]
    public class UserInterfaceEnqueueEventCommand : IUserInterfaceEnqueueEventCommand
    {
        /// <inheritdoc/>
        public byte CommandCode
        {
            get
            {
                // This is read from the factory each time, so it needs the factory field to be set
                // before first use.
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
        public async Task EnqueueUserInterfaceEventAsync(int eventId, UserInterfacePostEventControlFlags controlFlags)
        {
            // eventId and controlFlags go to the factory unchanged, and this method checks neither
            // the range nor the flags.
            IPiccoloCommand<INullResponse> command = _commandFactory.CreateCommand(eventId, controlFlags);

            // The task finishes only after the processor's task does, so a failed execution
            // reaches the caller as an exception on await.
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
        private readonly IUserInterfacePostEventCommandFactory _commandFactory = default(IUserInterfacePostEventCommandFactory);
    }
}
