/*
 * Factory contract with one create method per environment kind; the hearing loss simulator and
 * media player take a locale, the other three take no arguments.
 */
namespace ProFit.Helpers.SoundEnvironments
{
    public interface ISoundEnvironmentFactory
    {
        ISoundCalibrationEnvironment CreateSoundCalibrationEnvironment();
        IHearingLossSimulatorSoundEnvironment CreateHearingLossSimulatorSoundEnvironment(string locale);
        ISpeechMappingSoundEnvironment CreateSpeechMappingSoundEnvironment();
        IMediaPlayerSoundEnvironment CreateMediaPlayerSoundEnvironment(string locale);
        IIndicatorsSoundEnvironment CreateIndicatorsSoundEnvironment();
    }
}
