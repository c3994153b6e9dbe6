/*
 * Holds the sound-view display state for real-time capture: the side shown, whether input and
 * output or only output can be shown, the display style, and which curve families are visible.
 * Visibility flags start from a one-time snapshot of the sound-view user preferences. They are
 * written back only when a real-time run ends on the displayed side, or on disposal, and only if
 * something changed since the last write. Target-level preference events switch target curves on
 * or off, and override flags force curves visible without touching the stored choice. Initialize
 * must receive a fitting data manager before the view mode can be derived; it hooks instrument,
 * real-time status and capture-side events that recompute the view mode or the display side.
 */
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.RealTime;
using ProFit.DataTracking;
using ProFit.Framework.Components;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using Shared.Framework.Components;
using System;
using SoundViewTabPref = ProFit.Framework.Preferences.UserPreferencesLogicCore.SoundViewTabUserPreferencesFacade;
using TargetTabPref = ProFit.Framework.Preferences.UserPreferencesLogicCore.TargetTabUserPreferencesFacade;

namespace ProFit.Application.Main.RealTimeCapture
{
    public class RealTimeDisplayManager : IDisposable, IRealTimeDisplayManager
    {
        #region Fields & Properties

        /// <summary>
        /// Stored user choices for curve visibility. The public getters may report true through an
        /// override, but only these raw values are written back by SyncToUserPrefs.
        /// </summary>
        private bool _showMaxOutputCurves;
        private bool _showAudiometricThresholdCurves;
        private bool _showSoftTargetResponseCurves;
        private bool _showAverageTargetResponseCurves;
        private bool _showLoudTargetResponseCurves;

        /// <summary>
        /// Starts as Undefined, and UpdateViewMode does nothing while the side is Undefined or
        /// None, so the view mode stays InputAndOutput until a real side arrives.
        /// </summary>
        private FittingSide _displaySide = FittingSide.Undefined;
        private SupportedViewMode _viewMode = SupportedViewMode.InputAndOutput;
        private SoundViewDisplayStyle _displayStyle;

        private FittingDataManager _fittingDataManager;
        private SoundViewTabPref _userPrefs;

        private TargetTabPref _targetUserPrefs;
        /// <summary>
        /// Override flags make a getter report true while leaving the stored choice unchanged, so a
        /// forced curve is not persisted as the user's setting.
        /// </summary>
        private bool _overrideShowSoftOn;
        private bool _overrideShowAverageOn;
        private bool _overrideShowLoudOn;
        private bool _overrideShowMaxOutputOn;

        public RealTimeDisplayManager()
        {
            // We don't need to stay in sync with the updates from the user prefs, so
            // initialize the fields, we want to display.
            _userPrefs = new SoundViewTabPref();
            // Read once here; later edits to these preferences made elsewhere are not picked up by
            // this instance.
            _showAudiometricThresholdCurves = _userPrefs.DisplayAudiometricThresholds;
            _showMaxOutputCurves = _userPrefs.DisplayMaxOutput;
            _showSoftTargetResponseCurves = _userPrefs.DisplaySoftTargetResponse;
            _showAverageTargetResponseCurves = _userPrefs.DisplayAverageTargetResponse;
            _showLoudTargetResponseCurves = _userPrefs.DisplayLoudTargetResponse;

            // We have to stay in sync with target changes to know when if we must override the targets
            // display options
            _targetUserPrefs = new TargetTabUserPreferencesFacade();
            // Each handler maps a target level above zero to showing that target's curves, and
            // zero or below to hiding them.
            _targetUserPrefs.TargetLevelSoftChanged += TargetUserPrefs_TargetLevelSoftChanged;
            _targetUserPrefs.TargetLevelMediumChanged += TargetUserPrefs_TargetLevelMediumChanged;
            _targetUserPrefs.TargetLevelLoudChanged += TargetUserPrefs_TargetLevelLoudChanged;

        }

        #endregion

        /// <summary>
        /// Can be called again with another manager. A non-null argument is required because it is
        /// dereferenced right after assignment, and the view mode is recomputed at the end.
        /// </summary>
        public void Initialize(FittingDataManager fittingDataManager)
        {
            if (_fittingDataManager != null)
            {
                // Unhooking must happen before the field is replaced, because the RealTimeManager
                // and RealTimeCaptureManager accessors read _fittingDataManager and must still
                // resolve to the old manager's objects.
                _fittingDataManager.InstrumentChanged -= FittingInstrument_SameInstrumentConnectedChanged;
                RealTimeManager.RealTimeRunnerStatus.AnyValueChanged -= RealTimeManager_RealTimeCurrentStatusChanged;
                RealTimeCaptureManager.CaptureSideChanged -= RealTimeCaptureManager_CaptureSideChanged;
            }
            _fittingDataManager = fittingDataManager;
            _fittingDataManager.InstrumentChanged += FittingInstrument_SameInstrumentConnectedChanged;
            RealTimeManager.RealTimeRunnerStatus.AnyValueChanged += RealTimeManager_RealTimeCurrentStatusChanged;
            RealTimeCaptureManager.CaptureSideChanged += RealTimeCaptureManager_CaptureSideChanged;
            UpdateViewMode();
        }

        #region Public Properties
        public FittingSide DisplaySide
        {
            get { return _displaySide; }
            set
            {
                // The equality guard stops UpdateViewMode from re-running when the same side is
                // assigned again.
                if (_displaySide == value)
                {
                    return;
                }

                _displaySide = value;
                // Real-time availability is checked per side, so a new side can change the
                // supported view mode.
                UpdateViewMode();
            }
        }

        public SupportedViewMode ViewMode
        {
            get { return _viewMode; }
            set
            {
                if (_viewMode == value)
                {
                    return;
                }

                _viewMode = value;
                // Switching to OutputOnly forces the capture mode to Responses; switching back to
                // InputAndOutput leaves the capture mode as it was.
                if (_viewMode == SupportedViewMode.OutputOnly)
                {
                    RealTimeCaptureManager.DataCaptureMode = RealTimeDataType.Responses;
                }

                // Raised only after the capture mode has been adjusted, so listeners see both
                // changes together.
                _supportedViewModeChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public SoundViewDisplayStyle DisplayStyle
        {
            get { return _displayStyle; }
            set
            {
                if (_displayStyle == value)
                {
                    return;
                }

                _displayStyle = value;
                _soundViewDisplayStyleChanged?.Invoke(this, EventArgs.Empty);
                // The style name is reported to tracking after listeners have been notified.
                TrackData.TrackSpeechMappingViewChanged(_displayStyle.ToString());
            }
        }

        public bool ShowMaxOutputCurves
        {
            get
            {
                // The getter ORs the override with the stored flag: override true and stored false
                // gives true. Setting false while the override is on still reads back true.
                if (OverrideShowMaxOutputOn)
                {
                    return true;
                }

                return _showMaxOutputCurves;
            }

            // The setter compares against the stored field, not the getter, so it can change the
            // stored value even while an override masks it.
            set
            {
                if (_showMaxOutputCurves != value)
                {
                    _showMaxOutputCurves = value;
                    OnSoundViewDisplayOptionsChanged(EventArgs.Empty);
                }
            }
        }

        public bool ShowAudiometricThresholdCurves
        {
            // Threshold curves have no override, so the getter returns the stored flag directly.
            get { return _showAudiometricThresholdCurves; }
            set
            {
                if (_showAudiometricThresholdCurves != value)
                {
                    _showAudiometricThresholdCurves = value;
                    OnSoundViewDisplayOptionsChanged(EventArgs.Empty);
                }
            }
        }

        public bool ShowSoftTargetsAndResponseCurves
        {
            get
            {
                if (OverrideShowSoftOn)
                {
                    return true;                           
                }

                return _showSoftTargetResponseCurves;
            }
            set
            {
                if (_showSoftTargetResponseCurves != value)
                {
                    _showSoftTargetResponseCurves = value;
                    OnSoundViewDisplayOptionsChanged(EventArgs.Empty);
                }
            }
        }

        public bool ShowAverageTargetsAndResponseCurves
        {
            get
            {
                if (OverrideShowAverageOn)
                {
                    return true;
                }

                return _showAverageTargetResponseCurves;
            }
            set
            {
                if (_showAverageTargetResponseCurves != value)
                {
                    _showAverageTargetResponseCurves = value;
                    OnSoundViewDisplayOptionsChanged(EventArgs.Empty);
                }
            }
        }

        public bool ShowLoudTargetsAndResponseCurves
        {
            get
            {
                if (OverrideShowLoudOn)
                {
                    return true;
                }

                return _showLoudTargetResponseCurves;
            }
            set
            {
                if (_showLoudTargetResponseCurves != value)
                {
                    _showLoudTargetResponseCurves = value;
                    OnSoundViewDisplayOptionsChanged(EventArgs.Empty);
                }
            }
        }
        public bool OverrideShowSoftOn
        {
            get
            {
                return _overrideShowSoftOn;
            }
            // Override setters have no equality guard: every assignment, even of the same value,
            // raises the options event and marks the options as changed.
            set
            {
                _overrideShowSoftOn = value;
                OnSoundViewDisplayOptionsChanged(EventArgs.Empty);
            }
        }

        public bool OverrideShowAverageOn
        {
            get
            {
                return _overrideShowAverageOn;
            }
            set
            {
                _overrideShowAverageOn = value;
                OnSoundViewDisplayOptionsChanged(EventArgs.Empty);
            }
        }

        public bool OverrideShowLoudOn
        {
            get
            {
                return _overrideShowLoudOn;
            }
            set
            {
                _overrideShowLoudOn = value;
                OnSoundViewDisplayOptionsChanged(EventArgs.Empty);
            }
        }

        public bool OverrideShowMaxOutputOn
        {
            get
            {
                return _overrideShowMaxOutputOn;
            }
            set
            {
                _overrideShowMaxOutputOn = value;
                OnSoundViewDisplayOptionsChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// These accessors dereference _fittingDataManager, so they fail if used before Initialize
        /// has run.
        /// </summary>
        private RealTimeCaptureManager RealTimeCaptureManager
        {
            get { return _fittingDataManager.RealTimeCaptureManager; }
        }

        private IRealTimeManager RealTimeManager
        {
            get { return _fittingDataManager.RealTimeManager; }
        }
        #endregion

        #region LogicCore_Only

        internal void UpdateViewMode()
        {
            // Without a manager or a concrete side there is nothing to query, so the current mode
            // is kept.
            if (_fittingDataManager == null || _displaySide == FittingSide.Undefined || _displaySide == FittingSide.None)
            {
                return;
            }

            // For example, if real time is unavailable on the displayed side, the mode becomes
            // OutputOnly. Assigning through the ViewMode setter means the event fires only on an
            // actual change.
            var isRealTimeAvailable = RealTimeManager.IsRealTimeAvailableInCurrentState(_displaySide);
            ViewMode = isRealTimeAvailable ? SupportedViewMode.InputAndOutput : SupportedViewMode.OutputOnly;
        }

        #endregion

        #region Event Handlers
        private void RealTimeCaptureManager_CaptureSideChanged()
        {
            // Going through the DisplaySide setter means the view mode is recomputed only when the
            // capture side really differs.
            DisplaySide = RealTimeCaptureManager.CaptureSide;
        }

        private void FittingInstrument_SameInstrumentConnectedChanged(object sender, EventArgs e)
        {
            UpdateViewMode();
        }

        private void RealTimeManager_RealTimeCurrentStatusChanged(object sender, FittingSideValueChangedEventArgs<RealTimeStatus> e)
        {
            // Writing preferences is deferred until a run finishes: the change must include Ended,
            // touch the displayed side, follow an unsaved options change, and leave nothing
            // running.
            if (e.ValueChangeIncludes(RealTimeStatus.Ended) &&
                DisplaySide.IsSideIncluded(e.Side) &&
                _haveDisplayOptionsChangedSinceLastUserPrefResync &&
                !e.NewValue.IsRunning())
            {
                SyncToUserPrefs();
            }
        }

        internal void SyncToUserPrefs()
        {
            // Stored fields are written, not the getters, so override-forced visibility never
            // reaches the preferences.
            _userPrefs.DisplayAudiometricThresholds = _showAudiometricThresholdCurves;
            _userPrefs.DisplayMaxOutput = _showMaxOutputCurves;
            _userPrefs.DisplaySoftTargetResponse = _showSoftTargetResponseCurves;
            _userPrefs.DisplayAverageTargetResponse = _showAverageTargetResponseCurves;
            _userPrefs.DisplayLoudTargetResponse = _showLoudTargetResponseCurves;
            // Pending preference updates are committed through the shared manager, and the changed
            // flag is cleared only after that commit.
            UserPreferencesManagerProxy.Manager.CommitPendingUpdates(true);
            _haveDisplayOptionsChangedSinceLastUserPrefResync = false;
        }

        private void TargetUserPrefs_TargetLevelLoudChanged()
        {
            // These handlers go through the public setters, so they raise the options event and
            // mark the options as changed only when the stored value flips; the new value is then
            // saved at the next sync.
            ShowLoudTargetsAndResponseCurves = (_targetUserPrefs.TargetLevelLoud > 0);
        }

        private void TargetUserPrefs_TargetLevelMediumChanged()
        {
            ShowAverageTargetsAndResponseCurves = (_targetUserPrefs.TargetLevelMedium > 0);
        }

        private void TargetUserPrefs_TargetLevelSoftChanged()
        {
            ShowSoftTargetsAndResponseCurves = (_targetUserPrefs.TargetLevelSoft > 0);
        }
        #endregion

        #region Events
        /// <summary>
        /// Add and remove pass the named backing field by reference to the WeakMulticastDelegate
        /// helpers. The field stays null until a handler is added, which is why raising uses a
        /// null-conditional call.
        /// </summary>
        [WeakEvent("_supportedViewModeChanged")]
        public event EventHandler SupportedViewModeChanged
        {
            add { WeakMulticastDelegate<EventHandler>.Add(ref _supportedViewModeChanged, value); }
            remove { WeakMulticastDelegate<EventHandler>.Remove(ref _supportedViewModeChanged, value); }
        }

        [WeakEvent("_soundViewDisplayStyleChanged")]
        public event EventHandler SoundViewDisplayStyleChanged
        {
            add { WeakMulticastDelegate<EventHandler>.Add(ref _soundViewDisplayStyleChanged, value); }
            remove { WeakMulticastDelegate<EventHandler>.Remove(ref _soundViewDisplayStyleChanged, value); }
        }

        [WeakEvent("_soundViewDisplayOptionsChanged")]
        public event EventHandler SoundViewDisplayOptionsChanged
        {
            add { WeakMulticastDelegate<EventHandler>.Add(ref _soundViewDisplayOptionsChanged, value); }
            remove { WeakMulticastDelegate<EventHandler>.Remove(ref _soundViewDisplayOptionsChanged, value); }
        }

        /// <summary>
        /// Every visibility or override change passes through here, so the changed flag is set
        /// before listeners run, and it stays set even if a listener throws.
        /// </summary>
        protected virtual void OnSoundViewDisplayOptionsChanged(EventArgs e)
        {
            _haveDisplayOptionsChangedSinceLastUserPrefResync = true;
            _soundViewDisplayOptionsChanged?.Invoke(this, e);
        }

        private WeakMulticastDelegate<EventHandler> _supportedViewModeChanged;
        private WeakMulticastDelegate<EventHandler> _soundViewDisplayStyleChanged;
        private WeakMulticastDelegate<EventHandler> _soundViewDisplayOptionsChanged;
        /// <summary>
        /// Set by OnSoundViewDisplayOptionsChanged and cleared by SyncToUserPrefs; it decides
        /// whether a run end or disposal writes preferences.
        /// </summary>
        private bool _haveDisplayOptionsChangedSinceLastUserPrefResync;

        #endregion

        public void Dispose()
        {
            // Unsaved visibility changes are written out before teardown, even if no real-time run
            // has ended.
            if (_haveDisplayOptionsChangedSinceLastUserPrefResync)
            {
                SyncToUserPrefs();
            }
            if (_fittingDataManager != null)
            {
                // Unhooks the same three manager events that Initialize hooked, but only if
                // Initialize was ever called.
                RealTimeManager.RealTimeRunnerStatus.AnyValueChanged -= RealTimeManager_RealTimeCurrentStatusChanged;
                RealTimeCaptureManager.CaptureSideChanged -= RealTimeCaptureManager_CaptureSideChanged;
                _fittingDataManager.InstrumentChanged -= FittingInstrument_SameInstrumentConnectedChanged;
            }
        }
    }
}
