/*
 * Asks the device to play an indicator, like the first version but returning the int the processor
 * decodes from the reply. It uses its own factory type, so its command code and capability bit
 * come from that factory. The processor's task is returned directly, without awaiting.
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
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.UserInterface.ExecIndicatorV2 instead.", false)]
    public class UserInterfacePlayIndicatorCommandV2 : IUserInterfacePlayIndicatorCommandV2
    {
        // Private declarations

        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor = null;

        /// <summary>
        /// Left null here, so it must be supplied before PlayIndicatorAsync or the code properties
        /// are used.
        /// </summary>
        [NeedsDependency]
        private readonly IUserInterfacePlayIndicatorCommandFactoryV2 _commandFactory = null;

        /// <summary>
        /// Internal FCP Command Code
        /// </summary>
        public byte CommandCode => _commandFactory.CommandCode;

        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        /// <inheritdoc/>
        public Task<int> PlayIndicatorAsync(int indicatorId, int flags)
        {
            var command = _commandFactory.CreateCommand(indicatorId, flags);
            // Because the method is not async, an exception from CreateCommand reaches the caller
            // immediately rather than through the task.
            return _commandProcessor.ExecuteCommandAsync(command);
        }
    }
}
