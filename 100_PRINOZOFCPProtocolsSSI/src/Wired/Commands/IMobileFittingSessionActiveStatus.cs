/*
 * Exposes a single read-only flag, IsMobileFittingSessionActive.
 */
namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands
{
    public interface IMobileFittingSessionActiveStatus
    {
        bool IsMobileFittingSessionActive { get; }
    }
}
