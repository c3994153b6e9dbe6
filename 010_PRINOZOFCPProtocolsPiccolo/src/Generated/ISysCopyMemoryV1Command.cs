using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Threading.Tasks;
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// interface for the SysCopyMemoryV1 command handler
    /// </summary>
    public interface ISysCopyMemoryV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// System Copy memory
        /// </summary>
        Task CopyMemoryAsync(CopyMemoryTargetIdsV1 sourceId, CopyMemoryTargetIdsV1 targetId, uint length, uint sourceAddress, uint targetAddress);

        /// <summary>Create a command handler for the command.</summary>
        /// <returns> A command handler for the command.</returns>
        IPiccoloCommand<INullResponse> CreateCommand(CopyMemoryTargetIdsV1 sourceId, CopyMemoryTargetIdsV1 targetId, uint length, uint sourceAddress, uint targetAddress);
    }
}
