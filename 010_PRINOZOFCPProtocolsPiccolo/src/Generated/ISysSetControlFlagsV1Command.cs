using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Threading.Tasks;
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// interface for the SysSetControlFlagsV1 command handler
    /// </summary>
    public interface ISysSetControlFlagsV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// SysSetControlFlagsV1
        /// </summary>
        Task SetControlFlagsAsync(bool setBitsToOne, SysSetControlFlagsV1ControlFlags controlFlags, byte force = 0);

        /// <summary>Create a command handler for the command.</summary>
        /// <returns> A command handler for the command.</returns>
        IPiccoloCommand<INullResponse> CreateCommand(bool setBitsToOne, SysSetControlFlagsV1ControlFlags controlFlags, byte force = 0);
    }
}
