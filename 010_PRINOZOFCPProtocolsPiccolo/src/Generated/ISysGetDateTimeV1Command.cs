using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// interface for the SysGetDateTimeV1 command handler
    /// </summary>
    public interface ISysGetDateTimeV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// System Get Date and Time
        /// </summary>
        Task<ISysGetDateTimeV1Response> GetDateTimeAsync();

        /// <summary>Create a command handler for the command.</summary>
        /// <returns> A command handler for the command.</returns>
        IPiccoloCommand<ISysGetDateTimeV1Response> CreateCommand();
    }

    /// <summary>
    /// interface for the SysGetDateTimeV1Response
    /// </summary>
    public partial interface ISysGetDateTimeV1Response
    {
        /// <summary>
        /// Converts the response to a byte stream.
        /// </summary>
        IReadOnlyList<byte> GetBytes();
    }
}
