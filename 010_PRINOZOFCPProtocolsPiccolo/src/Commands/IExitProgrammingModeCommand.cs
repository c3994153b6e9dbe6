using System.Threading;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands
{
    /// <summary>
    /// Interface for exiting programming mode command.
    /// </summary>
    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.ExitProgrammingModeAsync instead.")]
    public interface IExitProgrammingModeCommand : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// Exits the programming mode.
        /// </summary>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>A task.</returns>
        Task ExitProgrammingModeAsync(CancellationToken cancellationToken = default);
    }
}
