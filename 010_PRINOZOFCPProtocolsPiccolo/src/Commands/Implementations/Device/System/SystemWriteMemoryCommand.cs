/*
 * Writes bytes to a device memory at a start address. The factory's CreateCommands builds the
 * write, and the processor's ExecuteCommandsAsync runs the whole result.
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
    ///<inheritdoc cref="ISystemWriteMemoryCommand" />
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.WriteMemoryV1 instead.")]
    public class SystemWriteMemoryCommand : ISystemWriteMemoryCommand
    {
        /// <summary>
        /// Both readonly fields are set from outside the class, since nothing here assigns them.
        /// </summary>
        [NeedsDependency] private readonly IPiccoloCommandProcessor _commandProcessor;
        [NeedsDependency] private readonly ISystemWriteMemoryCommandFactory _commandFactory;

        /// <inheritdoc />
        public byte CommandCode
            => _commandFactory.CommandCode;

        /// <inheritdoc />
        public int CapabilityBitIndex
            => _commandFactory.CapabilityBitIndex;

        /// <inheritdoc />
        public async Task WriteDataToMemoryAsync(MemoryIdentifier memory, uint address, IReadOnlyList<byte> data)
        {
            // Memory, address and data pass to the plural CreateCommands, and its whole result is
            // handed to ExecuteCommandsAsync instead of the single-command path the other classes
            // use.
            var command = _commandFactory.CreateCommands(memory, address, data);
            // Completes only after the processor's ExecuteCommandsAsync finishes with the
            // factory's entire result.
            await _commandProcessor.ExecuteCommandsAsync(command).ConfigureAwait(false);
        }
    }
}
