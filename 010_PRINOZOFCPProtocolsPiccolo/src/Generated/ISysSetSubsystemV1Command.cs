using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// interface for the SysSetSubsystemV1 command handler
    /// </summary>
    public interface ISysSetSubsystemV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// System Set Subsystem
        /// </summary>
        Task SetSubsystemAsync(SubsystemIdsV1 subsystem, bool enable);

        /// <summary>Create a command handler for the command.</summary>
        /// <returns> A command handler for the command.</returns>
        IPiccoloCommand<INullResponse> CreateCommand(SubsystemIdsV1 subsystem, bool enable);
    }
}
