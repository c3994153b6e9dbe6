using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System;
using System.Threading.Tasks;
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// interface for the SysSetControlFlagsV1a command handler
    /// </summary>
    public interface ISysSetControlFlagsV1aCommand : IIsSupportedCommand
    {
        /// <summary>
        /// System Set Control Flags
        /// </summary>
        Task SetControlFlagsAsync(bool setBitsToOne, SysSetControlFlagsV1aControlFlags controlFlags, byte force = 0);

        /// <summary>Create a command handler for the command.</summary>
        /// <returns> A command handler for the command.</returns>
        IPiccoloCommand<INullResponse> CreateCommand(bool setBitsToOne, SysSetControlFlagsV1aControlFlags controlFlags, byte force = 0);
    }
}
