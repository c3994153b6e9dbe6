using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Threading.Tasks;
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// interface for the SysGetAuthenticationChallengeV1 command handler
    /// </summary>
    public interface ISysGetAuthenticationChallengeV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// Get Authentication Challenge
        /// </summary>
        Task<byte[]> GetAuthenticationChallengeAsync();

        /// <summary>Create a command handler for the command.</summary>
        /// <returns> A command handler for the command.</returns>
        IPiccoloCommand<byte[]> CreateCommand();
    }
}
