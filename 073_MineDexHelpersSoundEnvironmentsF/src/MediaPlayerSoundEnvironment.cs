/*
 * Loads one media item at a time into _playable, either a named event from the inherited
 * dictionary or a file sound wrapped in FMODSoundWrapper, and exposes its position, duration,
 * volume and waveform. SetCurrentMedia swaps the item and clears the playing and paused flags.
 * Callers then record state through IsPlaying and pause through IsPaused, which also force-stops
 * the indicators environment. ForceStop halts playback and raises ForceStopped.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using FMODWrapper;
using ProFit.Framework.WaveForm;

namespace ProFit.Helpers.SoundEnvironments.FMOD
{
  internal class MediaPlayerSoundEnvironment : FMODCommonBase, IMediaPlayerSoundEnvironment
  {
    private string _locale = string.Empty;
    private FMODSoundWrapper _soundWrapper;
    private IFMODPlayable _playable;
    private bool _isPlaying;
    private bool _isPaused;

    public event EventHandler ForceStopped;

    public MediaPlayerSoundEnvironment()
    {
      this._locale = string.Empty;
      this.Initialize();
    }

    public MediaPlayerSoundEnvironment(string locale)
    {
      // English maps to an empty locale, and any other value is stored as given.
      if (locale != "en")
        this._locale = locale;
      this.Initialize();
    }

    public void Initialize()
    {
      this._eventDictionary = new Dictionary<string, FMODEvent>();
    }

    public void Dispose()
    {
      foreach (FMODEvent fmodEvent in this._eventDictionary.Values)
        fmodEvent.Dispose();
      this._eventDictionary.Clear();
      this._eventDictionary = null;
      this.SoundWrapper = null;
      this._playable = null;
      this._isPaused = false;
      this._isPlaying = false;
    }

    public string Locale => this._locale;

    public bool IsPlaying
    {
      set
      {
        // Setting the flag also recentres the listener at the origin; it does not start or stop
        // the sound.
        SoundEnvironmentManagerBase.Instance.FMODEventSystem.Set3DListenerPosition(0.0f, 0.0f, 0.0f);
        this._isPlaying = value;
      }
      get => this._isPlaying;
    }

    public bool IsPaused
    {
      set
      {
        // Pausing first force-stops any indicator; this setter needs loaded media, because
        // _playable is used without a null check.
        if (value)
          this.StopIndicators();
        this._playable.Paused = value;
        this._isPaused = value;
      }
      get => this._isPaused;
    }

    public bool IsPlayingOrPaused => this._isPlaying || this._isPaused;

    private void StopIndicators()
    {
      if (SoundEnvironmentManagerBase.Instance.IsIndicatorsSoundEnvironmentNull)
        return;
      SoundEnvironmentManagerBase.Instance.IndicatorsSoundEnvironment.ForceStop();
    }

    public void SetCurrentMedia(string name, bool isFMODEvent)
    {
      // An empty name unloads the current media and disposes any file sound through the
      // SoundWrapper setter.
      if (name == string.Empty)
      {
        this.SoundWrapper = null;
        this._playable = null;
      }
      else
      {
        if (isFMODEvent)
        {
          // Reduces a path to a bare event name, e.g. "C:\media\Intro.mp3" becomes "Intro"; that
          // name must exist in the dictionary, or KeyNotFoundException is thrown.
          int lastBackslashIndex = name.LastIndexOf("\\");
          name = name.Substring(lastBackslashIndex + 1);
          name = name.Replace(".mp3", "");
          name = name.Replace(".wmv", "");
          name = name.Replace(".wav", "");
          this._playable?.Stop();
          this.SoundWrapper = null;
          this._playable = this._eventDictionary[name];
          // Starting and then pausing leaves the event loaded and silent, ready to play.
          this._playable.Start();
          this._playable.Paused = true;
        }
        else
        {
          // The previous item is stopped before the setter below disposes its sound.
          this._playable?.Stop();
          this.SoundWrapper = new FMODSoundWrapper(name);
          this._playable = this.SoundWrapper.Sound;
        }
        this._playable.Set3DAttributes(0.0f, 0.0f, 0.0f);
        SoundEnvironmentManagerBase.Instance.FMODEventSystem.Set3DListenerPosition(0.0f, 0.0f, 0.0f);
        this._isPlaying = false;
        this._isPaused = false;
      }
    }

    public bool EventOrSoundLoaded => this._playable != null;

    /// <summary>
    /// Position is in milliseconds, e.g. 75500 gives 75 seconds, shown as "01:15".
    /// </summary>
    public string CurrentPositionString => this.CreateTimeString((this._playable?.Position ?? 0) / 1000);

    public double CurrentPosition
    {
      set
      {
        int positionMilliseconds = (int) value;
        // Requests at or past the end are clamped to just inside it, e.g. a Duration of 60000 and
        // a value of 70000 give 59999; this needs loaded media.
        if (positionMilliseconds >= this._playable.Duration)
          this._playable.Position = this._playable.Duration - 1;
        else
          this._playable.Position = positionMilliseconds;
      }
      get => this._playable?.Position ?? 0;
    }

    public double Duration => this._playable?.Duration ?? 0;

    public string DurationString => this.CreateTimeString((int) this.Duration / 1000);

    public int Volume
    {
      // Volume is a 0–100 percentage of the float volume; the getter truncates, so 0.755 reads as
      // 75, and no media reads as 0.
      set => this._playable.Volume = (float) value / 100f;
      get => (int) ((this._playable?.Volume ?? 0.0f) * 100f);
    }

    private FMODSoundWrapper SoundWrapper
    {
      set
      {
        // Assigning the same wrapper again is ignored so that it is not disposed while in use; a
        // different value disposes the old one.
        if (this._soundWrapper == value)
          return;
        this._soundWrapper?.Dispose();
        this._soundWrapper = value;
      }
      get => this._soundWrapper;
    }

    private string CreateTimeString(int seconds)
    {
      // Builds [H:]MM:SS, e.g. 3725 seconds gives 1 hour, 125 left, then 2 minutes and 5 seconds,
      // so "1:02:05"; hours are unpadded and shown only when nonzero.
      int hours = seconds / 3600;
      int secondsAfterHours = seconds - hours * 3600;
      int minutes = secondsAfterHours / 60;
      int secondsAfterMinutes = secondsAfterHours - minutes * 60;
      string secondsText;
      if (secondsAfterMinutes < 10)
      {
        string secondsDigits = secondsAfterMinutes.ToString(CultureInfo.InvariantCulture);
        secondsText = string.Format(CultureInfo.InvariantCulture, ":0{0}", secondsDigits);
      }
      else
        secondsText = string.Format(CultureInfo.InvariantCulture, ":{0}", secondsAfterMinutes.ToString(CultureInfo.InvariantCulture));
      string minutesAndSeconds = minutes >= 10 ? string.Format(CultureInfo.InvariantCulture, "{0}{1}", minutes.ToString(CultureInfo.InvariantCulture), secondsText) : string.Format(CultureInfo.InvariantCulture, "0{0}{1}", minutes.ToString(CultureInfo.InvariantCulture), secondsText);
      return hours <= 0 ? minutesAndSeconds : string.Format(CultureInfo.InvariantCulture, "{0}:{1}", hours.ToString(CultureInfo.InvariantCulture), minutesAndSeconds);
    }

    public WFMData GetWaveformDataForFile(string filename)
    {
      // A missing file yields an empty WFMData; otherwise a temporary wrapper is created and
      // disposed once the data is read.
      if (!File.Exists(filename))
        return new WFMData();
      using (FMODSoundWrapper fmodSoundWrapper = new FMODSoundWrapper(filename))
        return fmodSoundWrapper.Sound.GetWaveformData(string.Empty);
    }

    public WFMData GetCurrentWaveform() => this._playable.GetWaveformData(PathHelpers.GetExecutingPath());

    public WFMData GetCurrentWaveform(string locale) => this._playable.GetWaveformData(PathHelpers.GetExecutingPath(), locale);

    public void ForceStop()
    {
      // Does nothing unless media is playing or paused; the inherited Stop unmutes and stops each
      // dictionary event.
      if (!this.IsPlayingOrPaused)
        return;
      this.Stop();
      this.ForceStopped?.Invoke(this, EventArgs.Empty);
    }
  }
}
