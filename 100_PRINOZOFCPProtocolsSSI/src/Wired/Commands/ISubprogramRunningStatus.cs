/*
 * Exposes a single read-only flag saying whether a subprogram is running.
 */
namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands
{
    public interface ISubprogramRunningStatus
    {
        bool IsSubprogramRunning { get; }
    }
}
