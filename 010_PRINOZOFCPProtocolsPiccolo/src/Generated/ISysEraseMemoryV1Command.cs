using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// interface for the SysEraseMemoryV1 command handler
    /// </summary>
    public interface ISysEraseMemoryV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// System Erase memory
        /// </summary>
        Task EraseMemoryAsync(EraseMemoryTargetIdsV1 spaceId, uint length, uint address);

        /// <summary>Create a command handler for the command.</summary>
        /// <returns> A command handler for the command.</returns>
        IPiccoloCommand<INullResponse> CreateCommand(EraseMemoryTargetIdsV1 spaceId, uint length, uint address);
    }
}
