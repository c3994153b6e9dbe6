/*
 * Hands out the audiometer manager that starts and stops test tones.
 */
using ProFit.Framework.Communications.Audiometer;

namespace ProFit.Framework.Communications.FittingInterfacesAndTypes;

public interface IAudiometerServices
{
    IAudiometerManager GetAudiometerManager();
}
