/*
 * Works out which memories the device can target in two steps. First the processor sends the
 * factory's request and returns the decoded reply. Then the same factory converts that reply into
 * a list of MemoryIdentifier values. Both steps depend on the one factory, so the request and its
 * interpretation stay paired.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.System;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.System;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.System
{
    /// <summary>
    /// This command determines what memories were targetable by this aid.
    /// </summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.GetMemoryTargetsV1 instead.", false)]
    public class SystemGetMemoryTargetsCommand : ISystemGetMemoryTargetsCommand
    {
        // Private declarations

        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor = null;

        /// <summary>
        /// Used twice per call, to build the request and to map its reply, so it must be set before
        /// GetSupportedMemoryTargetsAsync runs.
        /// </summary>
        [NeedsDependency]
        private readonly ISystemGetMemoryTargetsCommandFactory _commandFactory = null;

        /// <summary>
        /// Internal FCP Command Code
        /// </summary>
        public byte CommandCode => _commandFactory.CommandCode;

        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        /// <inheritdoc/>
        public async Task<IList<MemoryIdentifier>> GetSupportedMemoryTargetsAsync()
        {
            var command = _commandFactory.CreateCommand();

            // This raw reply is not returned; it is used only as input to the mapping step below.
            var supportedCommandCodes = await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);

            // Whatever list GetSupportedMemories produces is returned unchanged, including an
            // empty one.
            return _commandFactory.GetSupportedMemories(supportedCommandCodes);
        }
    }
}
