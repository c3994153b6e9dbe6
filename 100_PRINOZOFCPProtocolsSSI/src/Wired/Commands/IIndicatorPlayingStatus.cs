/*
 * Exposes a single read-only flag, IsIndicatorPlaying.
 */
namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands
{
    public interface IIndicatorPlayingStatus
    {
        bool IsIndicatorPlaying { get; }
    }
}
