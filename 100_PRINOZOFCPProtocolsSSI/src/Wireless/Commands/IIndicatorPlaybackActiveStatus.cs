/*
 * Exposes a single read-only flag saying whether indicator playback is active.
 */
namespace PRINOZO.FCP.Protocols.SSI.Wireless.Commands
{
    public interface IIndicatorPlaybackActiveStatus
    {
        bool IsIndicatorPlaybackActive { get; }
    }
}
