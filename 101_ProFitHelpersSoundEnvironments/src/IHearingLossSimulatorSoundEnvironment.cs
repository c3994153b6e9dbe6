/*
 * Contract for a sound environment that adds calls to apply, clear and set amplitudes of HLS
 * effects to the shared base.
 */
using System;

namespace ProFit.Helpers.SoundEnvironments
{
    public interface IHearingLossSimulatorSoundEnvironment
        : ISoundEnvironmentBase,
        IDisposable
    {
        void ApplyHLSEffect(int frequency, int dbLoss);
        void ClearHLSEffects();
        void SetHLSEffectAmplitudes(float[] amplitudes);
    }
}
