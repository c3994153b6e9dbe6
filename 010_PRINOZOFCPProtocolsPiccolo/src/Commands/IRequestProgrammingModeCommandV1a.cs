/*
 * Variant of programming-mode entry that adds a second flag for inactivity-timeout behaviour; it
 * extends IExitProgrammingModeCommand, returns a bool and takes an optional cancellation token.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Commands
{
    using System.Threading;
    using System.Threading.Tasks;

    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.EnterProgrammingModeAsync instead.")]
    public interface IRequestProgrammingModeCommandV1a : IExitProgrammingModeCommand
    {
        Task<bool> EnterProgrammingModeAsync(bool forceReinitOnWirelessReconnectionTimeout, bool forceExitProgrammingModeOnWirelessInactivityTimeout, CancellationToken cancellationToken = default(CancellationToken));
    }
}
