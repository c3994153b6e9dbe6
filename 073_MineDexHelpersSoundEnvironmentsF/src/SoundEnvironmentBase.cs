/*
 * Base for sound environments that load one event group, optionally swapping in same-named events
 * from a locale-specific group, and then place the 3D listener. Both constructors capture the
 * shared event system and call Initialize, which fills the inherited event dictionary once. The
 * other methods move events or the listener and call Update so the change applies, and Dispose
 * releases the events.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using FMODWrapper;

namespace ProFit.Helpers.SoundEnvironments.FMOD
{
  internal abstract class SoundEnvironmentBase : FMODCommonBase, ISoundEnvironmentBase, IDisposable
  {
    protected FMODEventSystem _eventSystem;
    protected FMODEventGroup _eventGroup;
    protected FMODEventGroup _eventGroupIntl;
    private readonly SoundEnvironment _soundEnvironment = SoundEnvironment.Undefined;
    private readonly string _eventGroupName = string.Empty;
    private bool _isInitialized;
    protected string _eventGroupNameIntl = string.Empty;

    public SoundEnvironmentBase(SoundEnvironment soundEnvironment, string eventGroupName)
    {
      this._soundEnvironment = soundEnvironment;
      this._eventGroupName = eventGroupName;
      this._eventSystem = SoundEnvironmentManagerBase.Instance.FMODEventSystem;
      this._eventDictionary = new Dictionary<string, FMODEvent>();
      this.Initialize();
    }

    public SoundEnvironmentBase(
      SoundEnvironment soundEnvironment,
      string eventGroupName,
      string locale)
    {
      this._soundEnvironment = soundEnvironment;
      this._eventGroupName = eventGroupName;
      this._eventSystem = SoundEnvironmentManagerBase.Instance.FMODEventSystem;
      this._eventDictionary = new Dictionary<string, FMODEvent>();
      // Any locale other than "en" names a sibling group, e.g.
      // "InspireDesigner/HearingLossSimulator" with "de" gives
      // "InspireDesigner/HearingLossSimulator_de".
      if (locale != "en")
        this._eventGroupNameIntl = string.Format(CultureInfo.InvariantCulture, "{0}_{1}", this._eventGroupName, locale);
      this.Initialize();
    }

    public void Initialize()
    {
      // The flag makes repeat calls do nothing until Dispose clears it.
      if (this._isInitialized)
        return;
      this._isInitialized = true;
      this._eventGroup = this._eventSystem.GetEventGroup(this._eventGroupName);
      // If the localized group is missing, its name is cleared, so only the base group's events
      // are used.
      if (this._eventGroupNameIntl != string.Empty && this._eventSystem.EventGroupExists(this._eventGroupNameIntl))
        this._eventGroupIntl = this._eventSystem.GetEventGroup(this._eventGroupNameIntl);
      else
        this._eventGroupNameIntl = string.Empty;
      for (int index = 0; index < this._eventGroup.NumEvents; ++index)
      {
        FMODEvent ev = this._eventGroup.GetEvent(index);
        // A base event is replaced by the localized event of the same name; if fetching that event
        // throws, the base event is kept.
        if (this._eventGroupIntl != null && this._eventGroupIntl.EventExists(ev.Name))
        {
          FMODEvent fmodEvent;
          try
          {
            fmodEvent = this._eventGroupIntl.GetEvent(ev.Name);
          }
          catch (Exception)
          {
            fmodEvent = null;
            if (ev == null)
              throw;
          }
          if (fmodEvent != null)
            ev = fmodEvent;
        }
        ev.InitializePosition();
        ev.InitializeVolume();
        // Events are keyed by the chosen event's Name, and a duplicate name makes Add throw
        // ArgumentException.
        this._eventDictionary.Add(ev.Name, ev);
      }
      // The listed environments pass a named position to the string overload; every other one,
      // including SoundCalibration and HearingLossSimulator, takes the default branch.
      switch (this._soundEnvironment)
      {
        case SoundEnvironment.Restaurant:
          this.Set3DListenerPosition("RestaurantBackLeftTable");
          break;
        case SoundEnvironment.Home:
          this.Set3DListenerPosition("HomeChair");
          break;
        case SoundEnvironment.Automobile:
          this.Set3DListenerPosition("AutoDriver");
          break;
        case SoundEnvironment.Theater:
          this.Set3DListenerPosition("TheaterFrontMiddleCrowd");
          break;
        case SoundEnvironment.Outdoors:
          this.Set3DListenerPosition("OutdoorPlayground");
          break;
        default:
          // The default listener sits at the origin with zero velocity, facing +Z (0,0,1) with up
          // along +Y (0,1,0), following the parameter order position, velocity, forward, up.
          this.Set3DListenerPosition(0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 0.0f, 1f, 0.0f, 1f, 0.0f);
          break;
      }
    }

    public void Set3DListenerPosition(string position)
    {
    }

    public void Set3DListenerPosition(
      float posX,
      float posY,
      float posZ,
      float velX,
      float velY,
      float velZ,
      float forX,
      float forY,
      float forZ,
      float upX,
      float upY,
      float upZ)
    {
      this._eventSystem.Set3DListenerPosition(posX, posY, posZ, velX, velY, velZ, forX, forY, forZ, upX, upY, upZ);
      // Update follows so that the new listener placement takes effect without another call.
      this._eventSystem.Update();
    }

    public void Update() => this._eventSystem.Update();

    public void SetEventPosition(string eventName, float X, float Y, float Z)
    {
      // An unknown name throws KeyNotFoundException.
      this._eventDictionary[eventName].Set3DAttributes(X, Y, Z);
      this._eventSystem.Update();
    }

    public void ResetScene()
    {
      foreach (FMODEvent fmodEvent in this._eventDictionary.Values)
      {
        // Paused events are stopped as well as playing ones, so none is left paused.
        if (fmodEvent.IsPlaying || fmodEvent.Paused)
          fmodEvent.Stop();
      }
    }

    public int SoundEnvironmentSpeakerSetup => this._eventSystem.SoundEnvironmentSpeakerSetup;

    public SoundEnvironment SoundEnvironment => this._soundEnvironment;

    public float GetEventX(string identifier) => this._eventDictionary[identifier].Get3Dx();

    public float GetEventY(string identifier) => this._eventDictionary[identifier].Get3Dy();

    public float GetEventZ(string identifier) => this._eventDictionary[identifier].Get3Dz();

    public void Dispose()
    {
      this._eventSystem = null;
      this._eventGroup = null;
      foreach (FMODEvent fmodEvent in this._eventDictionary.Values)
        fmodEvent.Dispose();
      this._eventDictionary.Clear();
      this._isInitialized = false;
    }
  }
}
