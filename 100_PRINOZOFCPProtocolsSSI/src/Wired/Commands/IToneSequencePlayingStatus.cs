/*
 * Exposes a single read-only flag saying whether a tone sequence is playing.
 */
namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands
{
    public interface IToneSequencePlayingStatus
    {
        bool IsToneSequencePlaying { get; }
    }
}
