/*
 * Hearing loss simulator environment that loads the HearingLossSimulator event group, using a
 * localized variant when one exists, and forwards per-frequency effect settings to the shared
 * event system.
 */
using FMODWrapper;

namespace ProFit.Helpers.SoundEnvironments.FMOD
{
  internal class HearingLossSimulatorSoundEnvironment : SoundEnvironmentBase, IHearingLossSimulatorSoundEnvironment, ISoundEnvironmentBase, System.IDisposable
  {
    /// <summary>
    /// Eleven frequencies; entry i of the array passed to SetHLSEffectAmplitudes applies to entry i
    /// here.
    /// </summary>
    private int[] FREQUENCIES = new int[11]
    {
      125,
      250,
      500,
      750,
      1000,
      1500,
      2000,
      3000,
      4000,
      6000,
      8000
    };

    public HearingLossSimulatorSoundEnvironment(string locale)
      : base(SoundEnvironment.HearingLossSimulator, "InspireDesigner/HearingLossSimulator", locale)
    {
    }

    public void ApplyHLSEffect(int frequency, int dbLoss)
    {
      SoundEnvironmentManagerBase.Instance.FMODEventSystem.ApplyHLSEffect(frequency, dbLoss);
    }

    public void ClearHLSEffects()
    {
      SoundEnvironmentManagerBase.Instance.FMODEventSystem.ClearHLSEffects();
    }

    public void SetHLSEffectAmplitudes(float[] amplitudes)
    {
      for (int index = 0; index < this.FREQUENCIES.Length; ++index)
      {
        // Offsets each amplitude from 100 and scales it to a fraction, e.g. -20 gives 0.8 and 0
        // gives 1.0; amplitudes needs at least eleven entries, and any beyond that are ignored.
        float amplitude = 100f + amplitudes[index];
        SoundEnvironmentManagerBase.Instance.FMODEventSystem.ApplyHLSEffect(this.FREQUENCIES[index], amplitude / 100f);
      }
    }
  }
}
