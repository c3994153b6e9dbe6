/*
 * Calibration environment that loads the SoundCalibration event group, with no locale variant and
 * the default listener placement.
 */
using FMODWrapper;

namespace ProFit.Helpers.SoundEnvironments.FMOD
{
  internal class SoundCalibrationEnvironment : 
    SoundEnvironmentBase,
    ISoundCalibrationEnvironment,
    ISoundEnvironmentBase,
    System.IDisposable
  {
    public SoundCalibrationEnvironment()
      : base(SoundEnvironment.SoundCalibration, "InspireDesigner/SoundCalibration")
    {
    }
  }
}
