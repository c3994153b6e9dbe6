using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Threading.Tasks;
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// interface for the SysReadMemoryV1 command handler
    /// </summary>
    public interface ISysReadMemoryV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// System Read Memory
        /// </summary>
        Task<byte[]> ReadMemoryAsync(MemoryTargetIdsV1 spaceId, ushort length, uint address);

        /// <summary>Create a command handler for the command.</summary>
        /// <returns> A command handler for the command.</returns>
        IPiccoloCommand<byte[]> CreateCommand(MemoryTargetIdsV1 spaceId, ushort length, uint address);
    }
}
