/*
 * Decides whether real-time (speech mapping) data can be shown for the current fitting view and
 * side, and starts, stops or pauses the real-time stream to match. Initialize subscribes to the
 * model's side changes and to the real-time manager's supported-side and runner-status changes.
 * Each of these handlers re-runs RefreshPresentationRules, which recomputes the availability flags
 * and the ignored side, then starts or stops real time. Navigation passes each new view to the
 * public RefreshPresentationRules overload. A pause counter lets nested callers pause and resume,
 * and state changes are raised as events.
 */
using System;
using PRINOZO.Common.Extensions.System;
using Shared.Framework.Components;
using ProFit.Application.FittingLogicCore.RealTime;
using ProFit.Application.FittingViews;
using ProFit.Application.MVC;
using ProFit.Application.MVC.Controllers;
using ProFit.Framework.Components;
using ProFit.DataTracking;
using ProFit.DataTracking.DataTrackingObjects;
using ProFit.Application.Main.Managers;
using System.Threading.Tasks;

namespace ProFit.Application.Main.RealTimeCapture
{
    public class RealTimePresentationMediator : IDisposable
    {
        private IFittingModel _model;
        private IRealTimeManager _realTimeManager;
        private IRealTimeCaptureManager _realTimeCaptureManager;
        private IRealTimeDisplayManager _realTimeDisplayManager;
        private INavigationController _navigationController;

        /// <summary>
        /// Count of PauseRealTimeData calls not yet matched by ResumeRealTimeData; real time counts
        /// as paused while it is above zero.
        /// </summary>
        private int _pauseCounter;
        private bool _isRealTimePresentationAvailable;
        private bool _isRealTimeViewPresented;
        private bool _isRealTimeRequested;
        /// <summary>
        /// Side flags on which real time must not run, as computed by RefreshPresentationRulesOnly.
        /// </summary>
        private FittingSide _realTimeIgnoredSide;

        #region Constructors
        /// <summary>
        /// Only the display manager is stored here. Until Initialize runs, the public
        /// RefreshPresentationRules overload returns early because _model is null.
        /// </summary>
        public RealTimePresentationMediator(IRealTimeDisplayManager realTimeDisplayManager)
        {
            _realTimeDisplayManager = realTimeDisplayManager.ThrowIfNull("realTimeDisplayManager");
        }

        /// <summary>
        /// Can be called again: UnbindFromModel first detaches the handlers from the previous model
        /// and manager, so events are never subscribed twice.
        /// </summary>
        public void Initialize(IFittingModel fittingModel, IRealTimeManager realTimeManager, IRealTimeCaptureManager realTimeCaptureManager, INavigationController navigationController)
        {
            UnbindFromModel();

            _model = fittingModel.ThrowIfNull("fittingModel");
            _realTimeManager = realTimeManager.ThrowIfNull("realTimeManager");
            _realTimeCaptureManager = realTimeCaptureManager.ThrowIfNull("realTimeCaptureManager");
            _navigationController = navigationController.ThrowIfNull("navigationController");

            _model.SideChanged += Model_SideChanged;
            _realTimeManager.RealTimeSupportedSideChanged += RealTimeManager_RealTimeSupportedSideChanged;
            _realTimeManager.RealTimeRunnerStatus.SideValueChanged += RealTimeRunnerStatus_SideValueChanged;

            // Runs last because it reads the navigation controller's active view and the managers
            // set just above.
            RefreshPresentationRules();
        }
        #endregion

        #region Members and Properties
        public IRealTimeDisplayManager RealTimeDisplayManager { get { return _realTimeDisplayManager; } }

        public bool CurrentViewSupportsSpeechMappingMenu { get; private set; }
        public bool CurrentViewSupportsSpeechMapping { get; private set; }

        public bool IsRealTimePresentationAvailable
        {
            get
            {
                return _isRealTimePresentationAvailable;
            }
            private set
            {
                // The event is raised only when the value actually changes.
                if (_isRealTimePresentationAvailable != value)
                {
                    _isRealTimePresentationAvailable = value;
                    if (_realTimePresentationAvailableChanged != null)
                        _realTimePresentationAvailableChanged.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public bool IsRealTimeViewPresented
        {
            get
            {
                return _isRealTimeViewPresented;
            }
            private set
            {
                if (_isRealTimeViewPresented != value)
                {
                    _isRealTimeViewPresented = value;
                    if (_realTimeViewPresentedChanged != null)
                        _realTimeViewPresentedChanged.Invoke(this, EventArgs.Empty);

                    // Showing the view also marks real time as requested, and hiding it clears the
                    // request, so IsRealTimeRequestedAndSupported follows the view.
                    IsRealTimeRequested = value;

                    if (_isRealTimeViewPresented)
                    {
                        // Tracking happens only on a false-to-true change, after the event has
                        // been raised.
                        TrackData.SpeechMappingTurnedOn(_navigationController.ActiveView.GetViewDescription());
                        TrackData.TrackSpeechMappingConfig(GetSpeechMappingConfigData());
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the private property setter, this also starts or stops the stream.
        /// StartRealTimeAsync is not awaited, so this returns before the start completes.
        /// </summary>
        public void SetRealTimeViewPresented(bool value)
        {
            if (_isRealTimeViewPresented != value)
            {
                IsRealTimeViewPresented = value;

                if (value)
                    StartRealTimeAsync();
                else
                    StopRealTime();
            }
        }

        /// <summary>
        /// No change check and no event; it is set from IsRealTimeViewPresented and from the start
        /// and stop methods.
        /// </summary>
        public bool IsRealTimeRequested
        {
            get { return _isRealTimeRequested; }
            private set
            {
                _isRealTimeRequested = value;
            }
        }

        public IReadOnlyBinauralValueCalculator<RealTimeStatus> RealTimeDataStatus
        {
            get
            {
                return _realTimeManager.RealTimeRunnerStatus;
            }
        }

        public bool RealTimeServiceIsRunning
        {
            get
            {
                var realTimeManager = _realTimeManager;

                // Gives false before Initialize and after Dispose, when the manager reference is
                // null.
                if (realTimeManager == null)
                    return false;

                return realTimeManager.RealTimeRunnerStatus[_model.CurrentSide].IsRunning();
            }
        }

        public FittingSide RealTimeIgnoredSide
        {
            get { return _realTimeIgnoredSide; }
            private set { _realTimeIgnoredSide = value; }
        }
        #endregion

        #region Events
        [WeakEvent("_realTimePresentationAvailableChanged")]
        public event EventHandler RealTimePresentationAvailableChanged
        {
            add { WeakMulticastDelegate<EventHandler>.Add(ref _realTimePresentationAvailableChanged, value); }
            remove { WeakMulticastDelegate<EventHandler>.Remove(ref _realTimePresentationAvailableChanged, value); }
        }
        private WeakMulticastDelegate<EventHandler> _realTimePresentationAvailableChanged;

        [WeakEvent("_realTimeViewPresentedChanged")]
        public event EventHandler RealTimeViewPresentedChanged
        {
            add { WeakMulticastDelegate<EventHandler>.Add(ref _realTimeViewPresentedChanged, value); }
            remove { WeakMulticastDelegate<EventHandler>.Remove(ref _realTimeViewPresentedChanged, value); }
        }
        private WeakMulticastDelegate<EventHandler> _realTimeViewPresentedChanged;

        [WeakEvent("_realTimeViewRunningChanged")]
        public event EventHandler RealTimeViewRunningChanged
        {
            add { WeakMulticastDelegate<EventHandler>.Add(ref _realTimeViewRunningChanged, value); }
            remove { WeakMulticastDelegate<EventHandler>.Remove(ref _realTimeViewRunningChanged, value); }
        }
        private WeakMulticastDelegate<EventHandler> _realTimeViewRunningChanged;

        [WeakEvent("_realTimePresentationRulesChanged")]
        public event EventHandler RealTimePresentationRulesChanged
        {
            add { WeakMulticastDelegate<EventHandler>.Add(ref _realTimePresentationRulesChanged, value); }
            remove { WeakMulticastDelegate<EventHandler>.Remove(ref _realTimePresentationRulesChanged, value); }
        }
        private WeakMulticastDelegate<EventHandler> _realTimePresentationRulesChanged;
        #endregion

        #region Automatic real time management rules

        /// <summary>
        /// Recomputes the rules for the active view, then starts real time only if it is requested
        /// and allowed on the current side; otherwise it stops any running side.
        /// </summary>
        private void RefreshPresentationRules()
        {
            RefreshPresentationRulesOnly(_navigationController.ActiveView as IFittingView);

            if (IsRealTimeRequestedAndSupported)
                StartRealTimeData();
            else
                StopRealTime();
        }

        /// <summary>
        /// When the new view is the real-time view, this marks it presented, which also sets the
        /// request, but it never starts real time itself; it only stops it when presentation is
        /// unavailable.
        /// </summary>
        public void RefreshPresentationRules(IFittingView newFittingView)
        {
            if (_model == null)
                return;

            if (newFittingView.IsViewType(FittingViewType.RealTimeView))
                IsRealTimeViewPresented = true;

            RefreshPresentationRulesOnly(newFittingView);

            if (!IsRealTimePresentationAvailable)
                StopRealTime();
        }

        /// <summary>
        /// Example: if live data is not supported and captures exist only for Left, Left becomes
        /// available, Right is ignored, and presentation is available. Left is still ignored if its
        /// runner status is NotAvailable or the manager says real time is unavailable in the
        /// current state.
        /// </summary>
        private void RefreshPresentationRulesOnly(IFittingView currentFittingView)
        {
            // Requires both manager support and the view's SpeechMapping feature; a null view
            // gives false.
            CurrentViewSupportsSpeechMappingMenu =
                _realTimeManager.IsRealTimeFeatureSupported &&
                (currentFittingView?.SupportsFeature(FittingFeatures.SpeechMapping) ?? false);

            // The button also needs the menu, so it is never supported without it.
            CurrentViewSupportsSpeechMapping =
                CurrentViewSupportsSpeechMappingMenu &&
                (currentFittingView?.SupportsFeature(FittingFeatures.SpeechMappingButton) ?? false);

            var sidesWithRealTimeMenuAvailable = FittingSide.None;
            var sidesWithRealTimeMenuIgnored = FittingSide.None;
            if (CurrentViewSupportsSpeechMapping)
            {
                foreach (var side in _model.CurrentSide.GetSingleSideIterator())
                {
                    bool realTimeCapturesExist = false;

                    if (CurrentViewSupportsSpeechMapping)
                    {
                        if (_realTimeManager.IsLiveRealTimeDataSupported || _realTimeCaptureManager.DoRealTimeCapturesExist(side))
                        {
                            sidesWithRealTimeMenuAvailable = sidesWithRealTimeMenuAvailable.AddSide(side);
                            realTimeCapturesExist = true;
                        }
                    }

                    var isRealTimeAvailableInCurrentState = _realTimeManager.IsRealTimeAvailableInCurrentState(side);
                    // A side is ignored if any one of the three checks fails.
                    if ((_realTimeManager.RealTimeRunnerStatus[side] == RealTimeStatus.NotAvailable) || !realTimeCapturesExist || !isRealTimeAvailableInCurrentState)
                        sidesWithRealTimeMenuIgnored = sidesWithRealTimeMenuIgnored.AddSide(side);
                }
            }

            // True once at least one side has been added to the available flags.
            IsRealTimePresentationAvailable = sidesWithRealTimeMenuAvailable > FittingSide.None;
            RealTimeIgnoredSide = sidesWithRealTimeMenuIgnored;

            // With no side available the view is hidden, unless the current view is the real-time
            // view itself, which keeps it presented.
            if (sidesWithRealTimeMenuAvailable == FittingSide.None)
            {
                if (currentFittingView == null || !currentFittingView.IsViewType(FittingViewType.RealTimeView))
                    IsRealTimeViewPresented = false;
            }

            BasicLogManager.GetLogger("RealTimePresentationMediator").Debug($"Real time presentation rules: CurrentSide: {_model.CurrentSide}, SupportedSide: {sidesWithRealTimeMenuAvailable}, " +
                       $"IsRealTimeAvailable: {IsRealTimePresentationAvailable}, IsRealtimePresented: {IsRealTimeViewPresented}, " +
                       $"IsRealTimeRequested: {IsRealTimeRequested},  IsRealTimePaused: {RealTimePauseRequested}, " +
                       $"IsRealTimeRunning: {RealTimeServiceIsRunning}, RealTimeIgnoredSide: {RealTimeIgnoredSide}");

            // Raised on every recompute, even when no value changed.
            if (_realTimePresentationRulesChanged != null)
                _realTimePresentationRulesChanged.Invoke(this, EventArgs.Empty);
        }

        private void Model_SideChanged(object sender, EventArgs e)
        {
            BasicLogManager.GetLogger("RealTimePresentationMediator").Debug($"Side changed to {_model.CurrentSide}");
            // Runs before the stop below, so the new side may already be starting before the
            // opposite side is stopped.
            RefreshPresentationRules();

            // If double fit mode and current real time is running for other side then stop

            if (_model.CurrentSide.IsSingleSide() && _model.SupportedSide == FittingSide.Binaural)
            {
                FittingSide oppositeSide = _model.CurrentSide.GetOppositeSide();

                if (_realTimeManager.RealTimeRunnerStatus[oppositeSide].IsRunning())
                    _realTimeManager.StopRealTimeForFittingSide(oppositeSide);
            }
        }

        void RealTimeRunnerStatus_SideValueChanged(object sender, SingleSideValueChangedEventArgs<RealTimeStatus> e)
        {
            BasicLogManager.GetLogger("RealTimePresentationMediator").Info($"Real time data status for side {e.Side} changed to {e.NewValue}");

            // Only status changes that involve NotAvailable re-run the rules.
            if (e.ValueChangeIncludes(RealTimeStatus.NotAvailable))
                RefreshPresentationRules();

            if (e.ValueChangeIncludes(RealTimeStatus.Running))
            {
                if (_realTimeViewRunningChanged != null)
                    _realTimeViewRunningChanged.Invoke(this, EventArgs.Empty);
            }
        }

        void RealTimeManager_RealTimeSupportedSideChanged(object sender, EventArgs e)
        {
            BasicLogManager.GetLogger("RealTimePresentationMediator").Info("Supported side changed");
            RefreshPresentationRules();
        }

        /// <summary>
        /// All three conditions must hold. Example: with Right in the ignored side and Right as the
        /// current side, this is false even when real time is requested.
        /// </summary>
        private bool IsRealTimeRequestedAndSupported
        {
            get
            {
                return IsRealTimePresentationAvailable && !RealTimeIgnoredSide.IsSideIncluded(_model.CurrentSide) && IsRealTimeRequested;
            }
        }
        #endregion

        #region Presentation rules independent properties and methods

        public void StartRealTimeData()
        {
            // The request is kept even when it is not supported yet, so a later refresh starts
            // real time once it becomes allowed.
            IsRealTimeRequested = true;
            if (IsRealTimeRequestedAndSupported)
                StartRealTimeAsync();
        }

        public void StopRealTimeData()
        {
            // Clearing the request stops later refreshes from restarting real time.
            IsRealTimeRequested = false;
            StopRealTime();
        }

        private async Task StartRealTimeAsync()
        {
            // Nothing starts while paused; the resume path restarts data through the manager once
            // the counter is back to zero.
            if (RealTimePauseRequested)
                return;

            await _realTimeManager.StartRealTimeForFittingSideAsync(_model.CurrentSide);
        }

        private void StopRealTime()
        {
            // Stops only when the binaural status reports running, on the side GetTrueSide picks
            // from statuses other than Stopped.
            if (_realTimeManager.RealTimeRunnerStatus.Binaural.IsRunning())
            {
                var side = _realTimeManager.RealTimeRunnerStatus.GetTrueSide(x => x != RealTimeStatus.Stopped);
                _realTimeManager.StopRealTimeForFittingSide(side);
            }
        }
        #endregion

        #region Real time pop up properties and methods

        private bool RealTimePauseRequested { get { return _pauseCounter > 0; } }

        /// <summary>
        /// Only the first pause reaches the manager. Example: two pauses leave the counter at 2;
        /// the first resume brings it to 1 and does nothing; the second brings it to 0 and resumes
        /// the current side.
        /// </summary>
        public void PauseRealTimeData()
        {
            _pauseCounter++;

            if (_pauseCounter == 1)
            {
                _realTimeManager.PauseRealTimeData();
            }
        }

        public void ResumeRealTimeData()
        {
            // The guard keeps the count at zero or above; a resume with no pending pause still
            // ends at zero and calls the manager's resume.
            if (_pauseCounter > 0)
                _pauseCounter--;

            if (_pauseCounter == 0)
            {
                _realTimeManager.ResumeRealTimeData(_model.CurrentSide);
            }
        }
        #endregion

        #region IDisposable implementation

        /// <summary>
        /// The display manager given to the constructor is disposed here too, after the handlers
        /// are detached.
        /// </summary>
        public void Dispose()
        {
            UnbindFromModel();

            _realTimeDisplayManager.Dispose();
        }

        /// <summary>
        /// Handlers are removed before the references are cleared; the navigation controller
        /// reference is kept.
        /// </summary>
        private void UnbindFromModel()
        {
            if (_model != null)
            {
                _model.SideChanged -= Model_SideChanged;
                _model = null;
            }

            if (_realTimeManager != null)
            {
                _realTimeManager.RealTimeSupportedSideChanged -= RealTimeManager_RealTimeSupportedSideChanged;
                _realTimeManager.RealTimeRunnerStatus.SideValueChanged -= RealTimeRunnerStatus_SideValueChanged;
                _realTimeManager = null;
            }

            _realTimeCaptureManager = null;
        }

        /// <summary>
        /// A snapshot of the display settings, with enum values turned into strings, tracked when
        /// the view becomes presented.
        /// </summary>
        private SpeechMappingConfigData GetSpeechMappingConfigData()
        {
            return new SpeechMappingConfigData
            {
                ViewMode = _realTimeDisplayManager.ViewMode.ToString(),
                DisplayStyle = _realTimeDisplayManager.DisplayStyle.ToString(),
                ShowAudiometricThresholdCurves = _realTimeDisplayManager.ShowAudiometricThresholdCurves,
                ShowSoftTargetsAndResponseCurves = _realTimeDisplayManager.ShowSoftTargetsAndResponseCurves,
                ShowAverageTargetsAndResponseCurves = _realTimeDisplayManager.ShowAverageTargetsAndResponseCurves,
                ShowLoudTargetsAndResponseCurves = _realTimeDisplayManager.ShowLoudTargetsAndResponseCurves,
                ShowMaxOutputCurves = _realTimeDisplayManager.ShowMaxOutputCurves
            };
        }
        #endregion
    }
}
