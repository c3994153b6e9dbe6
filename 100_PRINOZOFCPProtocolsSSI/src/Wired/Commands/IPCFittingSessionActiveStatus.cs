/*
 * Exposes a single read-only flag, IsPcFittingSessionActive.
 */
namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands
{
    public interface IPCFittingSessionActiveStatus
    {
        bool IsPcFittingSessionActive { get; }
    }
}
