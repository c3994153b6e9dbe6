using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// interface for the SysClearExceptionV1 command handler
    /// </summary>
    public interface ISysClearExceptionV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// System Clear hard fault data
        /// </summary>
        Task ClearExceptionAsync();

        /// <summary>Create a command handler for the command.</summary>
        /// <returns> A command handler for the command.</returns>
        IPiccoloCommand<INullResponse> CreateCommand();
    }
}
