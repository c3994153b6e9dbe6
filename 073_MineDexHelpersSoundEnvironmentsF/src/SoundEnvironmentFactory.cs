/*
 * Each method returns a new instance. The calibration, hearing loss and indicators environments
 * fetch their event groups from SoundEnvironmentManagerBase.Instance while being constructed, so
 * its FMODEventSystem must be ready before these methods are called.
 */
namespace ProFit.Helpers.SoundEnvironments.FMOD
{
  public class SoundEnvironmentFactory : ISoundEnvironmentFactory
  {
    public ISoundCalibrationEnvironment CreateSoundCalibrationEnvironment() => new SoundCalibrationEnvironment();

    public IHearingLossSimulatorSoundEnvironment CreateHearingLossSimulatorSoundEnvironment(string locale) => new HearingLossSimulatorSoundEnvironment(locale);

    public ISpeechMappingSoundEnvironment CreateSpeechMappingSoundEnvironment() => new SpeechMappingSoundEnvironment();

    public ISpeechMappingSoundEnvironment CreateSpeechMappingSoundEnvironment(string locale) => new SpeechMappingSoundEnvironment(locale);

    public IMediaPlayerSoundEnvironment CreateMediaPlayerSoundEnvironment(string locale) => new MediaPlayerSoundEnvironment(locale);

    public IIndicatorsSoundEnvironment CreateIndicatorsSoundEnvironment() => new IndicatorsSoundEnvironment();
  }
}
