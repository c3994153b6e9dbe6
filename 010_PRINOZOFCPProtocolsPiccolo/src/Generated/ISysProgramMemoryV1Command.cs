using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using System.Threading.Tasks;
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// interface for the SysProgramMemoryV1 command handler
    /// </summary>
    public interface ISysProgramMemoryV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// System Program memory
        /// </summary>
        Task ProgramMemoryAsync(MemoryTargetIdsV1 spaceId, uint address, IReadOnlyList<byte> data);

        /// <summary>Create a command handler for the command.</summary>
        /// <returns> A command handler for the command.</returns>
        IPiccoloCommand<INullResponse> CreateCommand(MemoryTargetIdsV1 spaceId, uint address, IReadOnlyList<byte> data);
    }
}
