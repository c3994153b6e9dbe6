/*
 * Asks the device to copy a block from one memory to another. Both memories, both addresses and
 * the length are handed to the factory unchanged, and the processor sends the result. The reply is
 * awaited and discarded, so completion means only that the processor finished without throwing.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.System;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.System;
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.System
{
    /// <summary>
    ///     This class implements the command and response to execute the copy memory command
    /// </summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.CopyMemoryV1 instead.", false)]
    public class SystemCopyMemoryCommand : ISystemCopyMemoryCommand
    {
        // Private declarations

        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor = null;

        /// <summary>
        /// Must be supplied before use, because nothing in this class assigns it.
        /// </summary>
        [NeedsDependency]
        private readonly ISystemCopyMemoryCommandFactory _commandFactory = null;

        /// <summary>
        /// Internal FCP Command Code
        /// </summary>
        public byte CommandCode => _commandFactory.CommandCode;

        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        /// <inheritdoc/>
        public async Task CopyDataAsync(MemoryIdentifier source, MemoryIdentifier target, uint sourceAddress, uint targetAddress, uint length)
        {
            // The argument order matters: source memory, target memory, source address, target
            // address, length. Swapping the two addresses compiles fine, since both are uint, but
            // it copies the wrong region.
            var command = _commandFactory.CreateCommand(source, target, sourceAddress, targetAddress, length);
            await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }
    }
}
