/*
 * Extends the shared base contract with one call that sets the sound distance, with a flag for
 * resetting.
 */
using System;

namespace ProFit.Helpers.SoundEnvironments
{
    public interface ISpeechMappingSoundEnvironment
        : ISoundEnvironmentBase,
        IDisposable
    {
        void SetSoundDistance(float distance, bool reset);
    }
}
