/*
 * Owns one FMODSound loaded from a file through the shared event system, and releases it on
 * Dispose.
 */
using System;
using System.Reflection;
using FMODWrapper;

namespace ProFit.Helpers.SoundEnvironments.FMOD
{
  public class FMODSoundWrapper : IDisposable
  {
    public FMODSound Sound { get; private set; }

    public FMODSoundWrapper(string fileName)
    {
      this.Sound = SoundEnvironmentManagerBase.Instance.FMODEventSystem.CreateSoundFromFile(fileName);
    }

    public void Dispose()
    {
      if (this.Sound == null)
        return;
      // Reads the private m_sound field by reflection and calls its public parameterless release
      // method when both exist; otherwise only Dispose below runs.
      object innerSound = typeof (FMODSound).GetField("m_sound", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(this.Sound);
      MethodInfo methodInfo = innerSound?.GetType().GetMethod("release", BindingFlags.Instance | BindingFlags.Public);
      if (methodInfo != null && methodInfo.GetParameters().Length == 0)
        methodInfo?.Invoke(innerSound, (object[]) null);
      this.Sound.Dispose();
      // Clearing Sound makes a second Dispose return at the null check.
      this.Sound = null;
    }
  }
}
