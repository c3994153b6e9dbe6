using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// interface for the SysSetDateTimeV1 command handler
    /// </summary>
    public interface ISysSetDateTimeV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// System Set Date and Time
        /// </summary>
        Task<DevReturnCodes> SetDateTimeAsync(DateTimeOffset? dateTime);

        /// <summary>Create a command handler for the command.</summary>
        /// <returns> A command handler for the command.</returns>
        IPiccoloCommand<DevReturnCodes> CreateCommand(DateTimeOffset? dateTime);
    }
}
