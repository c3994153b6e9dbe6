/*
 * Declares a memory write into a MemoryTargetIdsV1 space at an unsigned 32-bit address. Unlike the
 * other write commands here, its factory returns a sequence of commands, so one write can become
 * several commands.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface ISysWriteMemoryV1Command : IIsSupportedCommand
    {
        System.Threading.Tasks.Task WriteMemoryAsync(
            MemoryTargetIdsV1 spaceId,
            uint address,
            IReadOnlyList<byte> @data);

        IEnumerable<IPiccoloCommand<INullResponse>> CreateCommands(
            MemoryTargetIdsV1 spaceId,
            uint address,
            IReadOnlyList<byte> @data);
    }
}
