/*
 * Gives name-keyed control over a dictionary of FMOD events shared with the sound environment
 * classes that derive from it. Subclasses must fill _eventDictionary before any method here runs,
 * since every method reads it directly.
 */
using System.Collections.Generic;
using FMODWrapper;

namespace ProFit.Helpers.SoundEnvironments.FMOD
{
  internal abstract class FMODCommonBase
  {
    protected Dictionary<string, FMODEvent> _eventDictionary;

    public void SetIsActive(string eventName, bool isActive)
    {
      try
      {
        // Unknown names are ignored through the catch below, whereas SetVolume, GetVolume and
        // SetSoundPlaying let KeyNotFoundException escape.
        FMODEvent eventDictionary = this._eventDictionary[eventName];
        // A playing event is paused or resumed rather than restarted, and a stopped event is
        // started only when activating.
        if (eventDictionary.IsPlaying)
          eventDictionary.Paused = !isActive;
        else if (isActive)
          eventDictionary.Start();
      }
      catch (KeyNotFoundException)
      {
      }
    }

    public void MuteAll()
    {
      foreach (FMODEvent fmodEvent in this._eventDictionary.Values)
      {
        if (fmodEvent.IsPlaying)
          fmodEvent.Mute = true;
      }
    }

    public void UnMuteAll()
    {
      foreach (FMODEvent fmodEvent in this._eventDictionary.Values)
      {
        if (fmodEvent.IsPlaying)
          fmodEvent.Mute = false;
      }
    }

    public void SetVolume(string eventName, float volume)
    {
      this._eventDictionary[eventName].Volume = volume;
    }

    public float GetVolume(string eventName)
    {
      return this._eventDictionary[eventName].Volume;
    }

    public void SetSoundPlaying(string eventName, bool play)
    {
      FMODEvent eventDictionary = this._eventDictionary[eventName];
      // Starts a stopped event when play is true and stops a playing one when play is false.
      if (eventDictionary.IsPlaying == play)
        return;
      if (play)
        eventDictionary.Start();
      else
        eventDictionary.Stop();
    }

    public void SetVolume(string eventName, int percentage)
    {
      // Maps a percentage onto the float volume scale used by the other overload, e.g. 75 becomes
      // 0.75.
      this._eventDictionary[eventName].Volume = (float) percentage / 100f;
    }

    public void Stop()
    {
      foreach (FMODEvent fmodEvent in this._eventDictionary.Values)
      {
        // Clears any mute left by MuteAll before each event is stopped.
        fmodEvent.Mute = false;
        fmodEvent.Stop();
      }
    }
  }
}
