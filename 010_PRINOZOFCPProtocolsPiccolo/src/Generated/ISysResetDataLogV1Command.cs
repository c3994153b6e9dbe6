using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// interface for the SysResetDataLogV1 command handler
    /// </summary>
    public interface ISysResetDataLogV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// System Reset data log
        /// </summary>
        Task ResetDataLogAsync();

        /// <summary>Create a command handler for the command.</summary>
        /// <returns> A command handler for the command.</returns>
        IPiccoloCommand<INullResponse> CreateCommand();
    }
}
