using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// interface for the SysDelayV1 command handler
    /// </summary>
    public interface ISysDelayV1Command : IIsSupportedCommand
    {
        /// <summary>
        /// System Device Delay
        /// </summary>
        Task DelayAsync(ushort period);

        /// <summary>Create a command handler for the command.</summary>
        /// <returns> A command handler for the command.</returns>
        IPiccoloCommand<INullResponse> CreateCommand(ushort period);
    }
}
