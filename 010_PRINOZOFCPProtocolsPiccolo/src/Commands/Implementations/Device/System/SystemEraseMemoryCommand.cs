/*
 * Asks the device to erase part of one memory and hands back the processor's reply. The factory
 * encodes the memory, length and address, and the processor sends the command. The method returns
 * the processor's task directly instead of awaiting it, so the caller receives the INullResponse
 * task itself.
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
    ///     This class implements the command and response to execute the erase memory command in a Tandem aid
    /// </summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.EraseMemoryV1 instead.", false)]
    public class SystemEraseMemoryCommand : ISystemEraseMemoryCommand
    {
        // Private declarations

        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor = null;

        /// <summary>
        /// Must be supplied before use, otherwise EraseMemoryAsync and the code properties throw
        /// NullReferenceException.
        /// </summary>
        [NeedsDependency]
        private readonly ISystemEraseMemoryCommandFactory _commandFactory = null;

        /// <summary>
        /// Internal FCP Command Code
        /// </summary>
        public byte CommandCode => _commandFactory.CommandCode;

        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        /// <inheritdoc/>
        public Task<INullResponse> EraseMemoryAsync(MemoryIdentifier memory, uint length, uint address)
        {
            // The parameter order is length and then address, the reverse of the checksum
            // command's order. Both are uint, so swapped arguments are not caught by the compiler.
            var command = _commandFactory.CreateCommand(memory, length, address);
            // Because the method is not async, an exception from CreateCommand is thrown directly
            // to the caller instead of being stored in the returned task.
            return _commandProcessor.ExecuteCommandAsync(command);
        }
    }
}
