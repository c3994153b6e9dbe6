/*
 * Supplies the two locale strings that the manager hands to the hearing-loss simulator and
 * media-player environments when it creates them.
 */
using FMODWrapper;
using ProFit.Framework.WaveForm;
using System.ComponentModel.Design;
using System.Timers;

namespace ProFit.Helpers.SoundEnvironments.FMOD
{
    public interface IAudioLocale
    {
        string HLSLocale { get; }

        string MediaPlayerLocale { get; }
    }
}
