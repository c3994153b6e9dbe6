using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Threading.Tasks;
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// interface for the SysRebootV1 command handler
    /// </summary>
    public interface ISysRebootV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// System Reboot
        /// </summary>
        Task RebootAsync(Commands.Device.System.BootMode bootType, RebootPartitionsV1 partition);

        /// <summary>Create a command handler for the command.</summary>
        /// <returns> A command handler for the command.</returns>
        IPiccoloCommand<INullResponse> CreateCommand(Commands.Device.System.BootMode bootType, RebootPartitionsV1 partition);
    }
}
