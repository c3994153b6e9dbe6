/*
 * Contract for playing a tone at a frequency, level and input level, asynchronously.
 */
using System.Threading.Tasks;

namespace ProFit.Application.FittingViews.FittingGraphs
{
    public interface IAudiometerManager
    {
        Task PlayToneAsync(int frequency, double level, double inputLevel);
    }
}
