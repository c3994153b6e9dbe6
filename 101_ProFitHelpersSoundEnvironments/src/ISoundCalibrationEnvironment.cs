using System;

namespace ProFit.Helpers.SoundEnvironments
{
    /// <summary>
    /// The sound calibration scene; it adds nothing to the members every scene has.
    /// </summary>
    public interface ISoundCalibrationEnvironment
        : ISoundEnvironmentBase,
        IDisposable
    {
    }
}
