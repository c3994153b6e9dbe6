/*
 * Contract for entering programming mode that extends IExitProgrammingModeCommand for the exit
 * side; entry reports success as a bool and accepts an optional cancellation token defaulting to
 * none.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Commands
{
    using System.Threading;
    using System.Threading.Tasks;

    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.EnterProgrammingModeAsync instead.")]
    public interface IRequestProgrammingModeCommand : IExitProgrammingModeCommand
    {
        Task<bool> EnterProgrammingModeAsync(bool forceReinitOnWirelessReconnectionTimeout, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Single-call form in which isEntryRequest picks entry or exit; it is marked obsolete in
        /// favour of the separate enter and exit methods.
        /// </summary>
        [System.Obsolete("Use the EnterProgrammingModeAsync and ExitProgrammingModeAsync methods instead.")]
        Task<bool> RequestProgrammingModeAsync(bool isEntryRequest, CancellationToken cancellationToken = default(CancellationToken));
    }
}
