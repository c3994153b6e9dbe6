using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// interface for the SysSetBootPartitionV1 command handler
    /// </summary>
    public interface ISysSetBootPartitionV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// System Set Boot Partition
        /// </summary>
        Task SetBootPartitionAsync(SetBootPartitionV1 bootPartition);

        /// <summary>Create a command handler for the command.</summary>
        /// <returns> A command handler for the command.</returns>
        IPiccoloCommand<INullResponse> CreateCommand(SetBootPartitionV1 bootPartition);
    }
}
