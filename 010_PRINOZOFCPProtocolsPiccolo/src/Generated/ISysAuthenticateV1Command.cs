using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using System.Threading.Tasks;
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// interface for the SysAuthenticateV1 command handler
    /// </summary>
    public interface ISysAuthenticateV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// Authenticate
        /// </summary>
        Task<AuthenticationReturnCodes> AuthenticateAsync(IReadOnlyList<byte> response);

        /// <summary>Create a command handler for the command.</summary>
        /// <returns> A command handler for the command.</returns>
        IPiccoloCommand<AuthenticationReturnCodes> CreateCommand(IReadOnlyList<byte> response);
    }
}
