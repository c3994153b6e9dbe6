using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Threading.Tasks;
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// interface for the SysPowerOffV1 command handler
    /// </summary>
    public interface ISysPowerOffV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// Power Off
        /// </summary>
        Task PowerOffAsync(bool shipMode);

        /// <summary>Create a command handler for the command.</summary>
        /// <returns> A command handler for the command.</returns>
        IPiccoloCommand<INullResponse> CreateCommand(bool shipMode);
    }
}
