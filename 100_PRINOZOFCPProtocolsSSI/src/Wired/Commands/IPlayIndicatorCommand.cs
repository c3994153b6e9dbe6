/*
 * Offers two ways to play an Indicator: PlayIndicator returns synchronously, while
 * StartPlayingIndicatorAsync also takes a repeat count and returns a Task.
 */
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands
{
    public interface IPlayIndicatorCommand
    {
        void PlayIndicator(Indicator indicator);
        Task StartPlayingIndicatorAsync(Indicator indicator, int repeatCount);
    }
}
