using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Threading.Tasks;
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// interface for the SysCheckMemoryV1 command handler
    /// </summary>
    public interface ISysCheckMemoryV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// System Check memory
        /// </summary>
        Task<ushort> CheckMemoryAsync(MemoryTargetIdsV1 spaceId, uint length, uint address);

        /// <summary>Create a command handler for the command.</summary>
        /// <returns> A command handler for the command.</returns>
        IPiccoloCommand<ushort> CreateCommand(MemoryTargetIdsV1 spaceId, uint length, uint address);
    }
}
