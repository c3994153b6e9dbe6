/*
 * Asks the device to run a user-interface feature and returns the integer result that execution
 * yields. The feature id enum is cast to int before the factory builds the command, and the
 * injected processor executes it. Unlike the other commands here, the method is not async: it
 * returns the processor's task straight back.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.UserInterface;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.UserInterface;
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.UserInterface
{
    /// <inheritdoc cref="IUserInterfaceExecuteFeatureCommandV2"/>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.UserInterface.ExecFeatureV2 instead.")]
    public class UserInterfaceExecuteFeatureCommandV2 : IUserInterfaceExecuteFeatureCommandV2
    {
        /// <inheritdoc/>
        public byte CommandCode
        {
            get
            {
                // This is read from the factory each time, and nothing is stored in this class.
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
        public Task<int> ExecuteUserInterfaceFeatureAsync(UserInterfaceFeatureId featureId, int featureArgument, UserInterfaceExecuteFeatureControlFlags controlFlags)
        {
            // The enum cast keeps the underlying number, so a featureId whose value is 3 reaches
            // the factory as 3. Since this method is not async, an exception from CreateCommand is
            // thrown to the caller directly instead of being placed in a task.
            IPiccoloCommand<int> command = _commandFactory.CreateCommand((int)featureId, featureArgument, controlFlags);
            // The task is returned without awaiting, so no state machine is built here and no
            // ConfigureAwait is applied; the continuation context is decided where the caller
            // awaits.
            return _commandProcessor.ExecuteCommandAsync(command);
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
        private readonly IUserInterfaceExecuteFeatureCommandFactoryV2 _commandFactory = default(IUserInterfaceExecuteFeatureCommandFactoryV2);
    }
}
