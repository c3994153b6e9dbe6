using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Threading.Tasks;
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// interface for the SysSetControlFlagsV1b command handler
    /// </summary>
    public interface ISysSetControlFlagsV1bCommand : IIsSupportedCommand
    {
        /// <summary>
        /// System Set Control Flags
        /// </summary>
        Task SetControlFlagsAsync(bool setBitsToOne, SysSetControlFlagsV1bControlFlags controlFlags);

        /// <summary>Create a command handler for the command.</summary>
        /// <returns> A command handler for the command.</returns>
        IPiccoloCommand<INullResponse> CreateCommand(bool setBitsToOne, SysSetControlFlagsV1bControlFlags controlFlags);
    }
}
