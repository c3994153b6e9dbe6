/*
 * Plays short indicator sounds from the IndicatorsV2 event group, either one at a time or as a
 * blocking sequence. Initialize walks the group tree once, collecting events under normalized
 * lowercase names with a volume taken from configuration. Playing an indicator first force-stops
 * the media player and any indicator still sounding, then keeps the new one in _playable so that
 * StopCurrent and ForceStop can halt it.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using FMODWrapper;

namespace ProFit.Helpers.SoundEnvironments.FMOD
{
  internal class IndicatorsSoundEnvironment : FMODCommonBase, IIndicatorsSoundEnvironment
  {
    private readonly string _v2EventGroupName = "InspireDesigner/IndicatorsV2";
    private FMODEventGroup _eventGroupV2;
    private FMODEvent _playable;

    public event EventHandler ForceStopped;

    public IndicatorsSoundEnvironment()
    {
      this.Initialize();
    }

    public void Initialize()
    {
      this._eventDictionary = new Dictionary<string, FMODEvent>();
      this._eventGroupV2 = SoundEnvironmentManagerBase.Instance.FMODEventSystem.GetEventGroup(this._v2EventGroupName);
      // IndicatorSpeakerVolume is a percentage parsed with the invariant culture and defaults to
      // 100, e.g. "80" gives 0.8; a non-numeric value throws FormatException.
      float volume = float.Parse(ConfigurationManager.AppSettings["IndicatorSpeakerVolume"] ?? "100", CultureInfo.InvariantCulture) / 100f;
      this.InitializeV2Events(this._eventGroupV2, volume);
      SoundEnvironmentManagerBase.Instance.FMODEventSystem.Set3DListenerPosition(0.0f, 0.0f, 0.0f);
    }

    private void InitializeV2Events(FMODEventGroup group, float volume)
    {
      for (int index = 0; index < group.NumEvents; ++index)
      {
        try
        {
          FMODEvent fmodEvent = group.GetEvent(index);
          fmodEvent.Set3DAttributes(0.0f, 0.0f, 0.0f);
          fmodEvent.Volume = volume;
          // Keys are lowercased with spaces and hyphens removed, e.g. "Beep - Low" becomes
          // "beeplow"; the first event with a given key is kept, and events that throw are
          // skipped.
          string str = this.RemoveUnnecessaryCharacters(fmodEvent.Name.ToLowerInvariant());
          if (!this._eventDictionary.ContainsKey(str))
            this._eventDictionary.Add(str, fmodEvent);
        }
        catch
        {
        }
      }
      // Recurses into child groups so that events nested at any depth are registered.
      for (int indexFirst = 0; indexFirst < group.NumChildGroups; ++indexFirst)
        this.InitializeV2Events(group.GetChildGroup(indexFirst), volume);
    }

    public void Dispose()
    {
      this.Stop();
      foreach (FMODEvent fmodEvent in this._eventDictionary.Values)
        fmodEvent.Dispose();
      this._eventDictionary.Clear();
      this._eventDictionary = null;
      this._playable = null;
    }

    public void PlaySoundsSequentially(IEnumerable<string> soundkeys)
    {
      foreach (string soundkey in soundkeys)
      {
        FMODEvent ev;
        if (this.TryGetFModEvent(soundkey, out ev))
        {
          this.PlayFmodEvent(ev);
          bool flag = false;
          Stopwatch stopwatch = new Stopwatch();
          stopwatch.Start();
          // Blocks the calling thread, pumping Update and polling every 50 ms until the event
          // ends, or stopping it after 5 seconds, before moving to the next key; unknown keys are
          // skipped.
          while (!flag)
          {
            SoundEnvironmentManagerBase.Instance.FMODEventSystem.Update();
            if (ev.IsPlaying)
              Thread.Sleep(50);
            else
              flag = true;
            if (stopwatch.ElapsedMilliseconds >= 5000L)
            {
              ev.Stop();
              flag = true;
            }
          }
          stopwatch.Stop();
        }
      }
    }

    public void PlayIndicator(string name)
    {
      FMODEvent ev;
      if (!this.TryGetFModEvent(name, out ev))
        return;
      this.PlayFmodEvent(ev);
    }

    private void PlayFmodEvent(FMODEvent ev)
    {
      // The media player is force-stopped first so that it does not sound under the indicator.
      if (!SoundEnvironmentManagerBase.Instance.IsMediaPlayerSoundEnvironmentNull)
        SoundEnvironmentManagerBase.Instance.MediaPlayerSoundEnvironment.ForceStop();
      this.StopCurrent();
      this._playable = ev;
      ev.Start();
      ev.Set3DAttributes(0.0f, 0.0f, 0.0f);
      SoundEnvironmentManagerBase.Instance.FMODEventSystem.Set3DListenerPosition(0.0f, 0.0f, 0.0f);
    }

    private bool TryGetFModEvent(string key, out FMODEvent ev)
    {
      ev = null;
      // Only lowercases the key, so callers must pass the already stripped form, e.g. "beeplow",
      // to match the names built in InitializeV2Events.
      if (!this._eventDictionary.ContainsKey(key.ToLowerInvariant()))
        return false;
      ev = this._eventDictionary[key.ToLowerInvariant()];
      return true;
    }

    private void StopCurrent()
    {
      if (this._playable?.IsPlaying ?? false)
        this._playable.Stop();
    }

    public void ForceStop()
    {
      this.StopCurrent();
      // Raises ForceStopped even when nothing was playing, unlike the media player's ForceStop.
      this.ForceStopped?.Invoke(this, EventArgs.Empty);
    }

    private string RemoveUnnecessaryCharacters(string name)
    {
      return name.Replace(" ", "").Replace("-", "");
    }
  }
}
