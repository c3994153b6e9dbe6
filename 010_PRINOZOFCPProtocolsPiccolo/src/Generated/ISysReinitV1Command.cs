using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Threading.Tasks;
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// interface for the SysReinitV1 command handler
    /// </summary>
    public interface ISysReinitV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// Device Reinitialize Memory
        /// </summary>
        Task ReinitAsync(ReinitTargetMemoriesV1 memory);

        /// <summary>Create a command handler for the command.</summary>
        /// <returns> A command handler for the command.</returns>
        IPiccoloCommand<INullResponse> CreateCommand(ReinitTargetMemoriesV1 memory);
    }
}
