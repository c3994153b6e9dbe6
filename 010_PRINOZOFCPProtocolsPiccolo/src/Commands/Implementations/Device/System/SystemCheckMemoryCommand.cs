/*
 * Asks the device for a 16-bit checksum over a range of one memory. The factory encodes the
 * memory, start address and length into a command, and the processor sends it and returns the
 * decoded ushort. This class does no range checking itself.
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
    ///     This class implements the command and response to calculate the checksum of memory
    /// </summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.CheckMemoryV1 instead.", false)]
    public class SystemCheckMemoryCommand : ISystemCheckMemoryCommand
    {
        // Private declarations

        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor = null;

        /// <summary>
        /// Left null here and must be supplied before use, otherwise the command members throw
        /// NullReferenceException.
        /// </summary>
        [NeedsDependency]
        private readonly ISystemCheckMemoryCommandFactory _commandFactory = null;

        /// <summary>
        /// Internal FCP Command Code
        /// </summary>
        public byte CommandCode => _commandFactory.CommandCode;

        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        /// <inheritdoc/>
        public async Task<ushort> CalculateChecksumOfMemoryAsync(MemoryIdentifier memory, uint address, uint length)
        {
            // Arguments go to the factory in the order address and then length, which is the
            // reverse of the erase command's order.
            var command = _commandFactory.CreateCommand(memory, address, length);
            return await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }
    }
}
