using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// interface for the SrSetControlFlagsV1 command handler
    /// </summary>
    public interface ISrSetControlFlagsV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// Safe Reminders Set Control Flags
        /// </summary>
        Task SetControlFlagsAsync(bool setBitsToOne, SrSetControlFlagsV1ControlFlags controlFlags, byte force = 0);

        /// <summary>Create a command handler for the command.</summary>
        /// <returns> A command handler for the command.</returns>
        IPiccoloCommand<INullResponse> CreateCommand(bool setBitsToOne, SrSetControlFlagsV1ControlFlags controlFlags, byte force = 0);
    }
}
