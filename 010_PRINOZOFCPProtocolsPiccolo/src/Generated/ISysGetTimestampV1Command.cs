using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Threading.Tasks;
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// interface for the SysGetTimestampV1 command handler
    /// </summary>
    public interface ISysGetTimestampV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// Get the Time period since the last reset
        /// </summary>
        Task<TimeSpan> GetTimestampAsync();

        /// <summary>Create a command handler for the command.</summary>
        /// <returns> A command handler for the command.</returns>
        IPiccoloCommand<TimeSpan> CreateCommand();
    }
}
