/*
 * Numbers the sound environments from 0 to 7 and gives Undefined the value -1; None shares that
 * value, so the two compare equal.
 */
namespace ProFit.Helpers.SoundEnvironments
{
    public enum SoundEnvironment
    {
        Undefined = -1,
        Restaurant = 0,
        Home = 1,
        Automobile = 2,
        Theater = 3,
        Outdoors = 4,
        SoundCalibration = 5,
        HearingLossSimulator = 6,
        SpeechMapping = 7,

        // 042: no environment is the undefined one
        None = Undefined,
    }
}
