/*
 * Reads the system control flags from the device as a SystemControlFlags value. The factory builds
 * a parameterless request, and the processor sends it and decodes the reply. The processor's task
 * is returned directly, with no await in this class.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.System;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.System;
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.System
{
    /// <inheritdoc/>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.GetControlFlagsV1a instead.", false)]
    public class SystemGetControlFlagsCommand : ISystemGetControlFlagsCommand
    {
        // Private declarations

        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor = null;

        /// <summary>
        /// Provides the command and its identifying code and capability bit, and must be set before
        /// any call.
        /// </summary>
        [NeedsDependency]
        private readonly ISystemGetControlFlagsCommandFactory _commandFactory = null;

        /// <summary>
        /// Internal FCP Command Code
        /// </summary>
        public byte CommandCode => _commandFactory.CommandCode;

        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        /// <inheritdoc/>
        public Task<SystemControlFlags> GetControlFlagsAsync()
        {
            var command = _commandFactory.CreateCommand();
            // There is no async wrapper, so a failure in building the command is thrown
            // synchronously while processor failures arrive through the task.
            return _commandProcessor.ExecuteCommandAsync(command);
        }
    }
}
