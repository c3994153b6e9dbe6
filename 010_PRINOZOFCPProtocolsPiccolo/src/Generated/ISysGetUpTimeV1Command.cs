using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Threading.Tasks;
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// interface for the SysGetUpTimeV1 command handler
    /// </summary>
    public interface ISysGetUpTimeV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// Retrieves the up time
        /// </summary>
        Task<TimeSpan> GetUpTimeAsync();

        /// <summary>Create a command handler for the command.</summary>
        /// <returns> A command handler for the command.</returns>
        IPiccoloCommand<TimeSpan> CreateCommand();
    }
}
