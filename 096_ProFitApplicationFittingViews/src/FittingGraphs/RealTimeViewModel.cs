/*
 * Drives one side's real-time acoustic graph: it combines mediator, capture-manager, display-style
 * and instrument state into visibility flags and brush choices for the view, and exposes the
 * latest real-time frame for its side. SetActive subscribes to the instrument, the real-time
 * manager, the capture manager and the provider, and SetInactive detaches the same handlers, so
 * the two must stay paired. OnUpdateUIState is the single place that recomputes RealTimeVisible.
 * Assigning RealTimeVisible raises change notifications for every visibility and brush property,
 * and those getters are evaluated again on each read. Brushes are static and built once for all
 * instances, then picked per display style and side.
 */
using System;
using ProFit.Application.FittingLogicCore;
using System.Windows.Media;
using System.Windows;
using System.ComponentModel.Composition;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Fitting.Services.RealTime;
using ProFit.Application.FittingLogicCore.Managers;
using ProFit.Framework.Components;
using ProFit.Application.FittingLogicCore.RealTime;

namespace ProFit.Application.FittingViews.FittingGraphs
{
    /// <summary>
    /// NonShared makes MEF create a fresh instance for each import, so each side can have its own
    /// view model with its own subscriptions.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class RealTimeViewModel : FittingViewModel
    {
        #region Fields

        /// <summary>
        /// Resolved once from the context for the constructor's side; its events are attached in
        /// SetActive and detached in SetInactive.
        /// </summary>
        private readonly IFittingInstrument _fittingInstrument;

        /// <summary>
        /// Taken from the capture manager on activation and after each bulk replacement;
        /// SetInactive sets it back to null.
        /// </summary>
        private RealTimeCaptureCollection _realTimeCaptureCollection;
        /// <summary>
        /// Only filled when ShowLastSixCaptures is true at the moment of activation or bulk
        /// replacement.
        /// </summary>
        private RealTimeCaptureCollection _lastSixRealTimeCaptures;

        /// <summary>
        /// Mirrors whether the real-time view is presented, as computed in OnUpdateUIState.
        /// </summary>
        private bool _showStandardGraphsDueToSpeechMapping;

        private bool _realTimeCapturesVisible;
        /// <summary>
        /// Backing value for RealTimeVisible; it is written without an equality check, so every
        /// assignment raises notifications.
        /// </summary>
        private bool _realTimeVisible;

        /// <summary>
        /// Latest frame whose side matched this instance's Side.
        /// </summary>
        private IRealTimeDataAcousticView _realTimeDataFrame;

        #endregion

        #region Constructor

        /// <summary>
        /// Runs once before the type is first used, so every instance shares these brushes. Each
        /// edge colour serves the solid bar brush, the line brush and the rim of the matching
        /// cylinder brush, which adds a lighter centre colour.
        /// </summary>
        static RealTimeViewModel()
        {
            var inputEdge = Color.FromArgb(255, 247, 220, 159);
            var gainRightEdge = Color.FromArgb(255, 219, 106, 106);
            var gainLeftEdge = Color.FromArgb(255, 87, 172, 237);
            var attenuationEdge = Color.FromArgb(255, 128, 128, 128);

            _inputBrushCylinder = CreateCylinderBrush(inputEdge, Color.FromArgb(255, 255, 235, 189));
            _gainBrushCylinderRight = CreateCylinderBrush(gainRightEdge, Color.FromArgb(255, 243, 141, 141));
            _gainBrushCylinderLeft = CreateCylinderBrush(gainLeftEdge, Color.FromArgb(255, 118, 196, 255));
            _attenuationBrushCylinder = CreateCylinderBrush(attenuationEdge, Color.FromArgb(255, 154, 154, 154));

            _inputBrushBar = new SolidColorBrush(inputEdge);
            _gainBrushBarRight = new SolidColorBrush(gainRightEdge);
            _gainBrushBarLeft = new SolidColorBrush(gainLeftEdge);
            _attenuationBrushBar = new SolidColorBrush(attenuationEdge);

            // Requires Application.Current to exist when the type is first touched;
            // TryFindResource yields null for a missing key, and the cast passes that null on as
            // the brush.
            _maxMarkBrush = (Brush)System.Windows.Application.Current.TryFindResource("rightSideTextBrush");
            _maxMarkBrushLeft = (Brush)System.Windows.Application.Current.TryFindResource("leftSideTextBrush");

            _inputBrushLine = new SolidColorBrush(inputEdge);
            _gainBrushLineRight = new SolidColorBrush(gainRightEdge);
            _gainBrushLineLeft = new SolidColorBrush(gainLeftEdge);
        }

        /// <summary>
        /// MEF supplies the arguments; Side, the instrument and the provider stay fixed for the
        /// lifetime of the instance.
        /// </summary>
        [ImportingConstructor]
        public RealTimeViewModel(IFittingViewModelContext vmContext, Side singleSide, IRealTimeProvider realTimeProvider)
            : base(vmContext)
        {
            Side = singleSide;
            _fittingInstrument = vmContext.Instruments[singleSide];
            RealTimeProvider = realTimeProvider;
        }

        #endregion

        #region dependency properties

        /// <summary>
        /// Converted form of Side, used when asking the capture manager for the last six captures.
        /// </summary>
        public FittingSide FittingSide => Side.ToFittingSide();

        public Side Side { get; }

        public IRealTimeProvider RealTimeProvider { get; }

        /// <summary>
        /// Read only in SetActive and in the bulk-replacement handler, so a change takes effect at
        /// the next of those.
        /// </summary>
        public bool ShowLastSixCaptures { get; set; }

        public RealTimeCaptureCollection RealTimeCaptureCollection
        {
            get { return _realTimeCaptureCollection; }
            set { SetProperty(ref _realTimeCaptureCollection, value); }
        }

        public RealTimeCaptureCollection LastSixRealTimeCaptures
        {
            get { return _lastSixRealTimeCaptures; }
            set { SetProperty(ref _lastSixRealTimeCaptures, value); }
        }

        #endregion

        #region Override methods

        /// <summary>
        /// Called from the base class whenever the side changes
        /// </summary>
        protected override void OnSideChanged(EventArgs e)
        {
            // The base call runs first because OnUpdateUIState reads CurrentSide to decide whether
            // this side is relevant.
            base.OnSideChanged(e);
            OnUpdateUIState();
        }

        /// <summary>
        /// Sets this viewmodel as active.
        /// </summary>
        protected override void SetActive()
        {
            // Every subscription made here is removed in SetInactive; calling SetActive twice
            // without SetInactive in between would attach each handler twice and run it twice per
            // event.
            base.SetActive();

            _fittingInstrument.FittingDataChanged += OnFittingDataChanged;

            // When the data manager has no real-time manager, no frames arrive and
            // RealTimeDataFrame keeps its last value.
            var rtManager = _fittingInstrument.FittingDataManager.RealTimeManager;
            if (rtManager != null)
                rtManager.RealTimeDataAvailable += OnRealTimeDataAvailable;

            var captureManager = RealTimeProvider.CaptureManager_GetCaptureManager();
            if (captureManager != null)
            {
                captureManager.DataCaptureModeChanged += OnDataCaptureModeChanged;
                // Initial snapshot; later replacements arrive through the bulk-replacement event
                // subscribed below.
                RealTimeCaptureCollection = captureManager.CompositeDataCollection;
                if (ShowLastSixCaptures)
                {
                    LastSixRealTimeCaptures = captureManager.GetLastSixCompositeDataCollection(FittingSide);
                }
            }

            RealTimeProvider.DisplayManager_SoundViewDisplayStyleChanged += OnDisplayStyleChanged;
            RealTimeProvider.Mediator_RealTimePresentationRulesChanged += OnUpdateUIStateHandler;
            RealTimeProvider.Mediator_RealTimeViewPresentedChanged += OnUpdateUIStateHandler;
            RealTimeProvider.Mediator_RealTimeRunningChanged += OnUpdateUIStateHandler;
            RealTimeProvider.CaptureManager_CaptureOverTimeActiveChanged += OnUpdateUIStateHandler;
            RealTimeProvider.CaptureManager_CaptureCompositeBulkReplacementCompleted += RealTimeCaptureManager_CaptureCompositeBulkReplacementCompleted;

            _fittingInstrument.LiveDisconnectedModeChanged += OnSameInstrumentConnectedChanged;

            // Computes the state now, so the graph reflects current conditions before any of the
            // subscribed events fires.
            OnUpdateUIState();
        }

        /// <summary>
        /// Sets this viewmodel as inactive.
        /// </summary>
        protected override void SetInactive()
        {
            // Detaches the handlers attached in SetActive; the base call comes last here,
            // mirroring its first position in SetActive.
            _fittingInstrument.FittingDataChanged -= OnFittingDataChanged;

            var rtManager = _fittingInstrument.FittingDataManager.RealTimeManager;
            if (rtManager != null)
                rtManager.RealTimeDataAvailable -= OnRealTimeDataAvailable;

            var captureManager = RealTimeProvider.CaptureManager_GetCaptureManager();
            if (captureManager != null)
            {
                captureManager.DataCaptureModeChanged -= OnDataCaptureModeChanged;
            }

            // Clearing the collection leaves the bound view without captures while inactive;
            // SetActive or a bulk replacement supplies it again.
            RealTimeCaptureCollection = null;

            RealTimeProvider.DisplayManager_SoundViewDisplayStyleChanged -= OnDisplayStyleChanged;
            RealTimeProvider.Mediator_RealTimePresentationRulesChanged -= OnUpdateUIStateHandler;
            RealTimeProvider.Mediator_RealTimeViewPresentedChanged -= OnUpdateUIStateHandler;
            RealTimeProvider.Mediator_RealTimeRunningChanged -= OnUpdateUIStateHandler;
            RealTimeProvider.CaptureManager_CaptureOverTimeActiveChanged -= OnUpdateUIStateHandler;
            RealTimeProvider.CaptureManager_CaptureCompositeBulkReplacementCompleted -= RealTimeCaptureManager_CaptureCompositeBulkReplacementCompleted;

            _fittingInstrument.LiveDisconnectedModeChanged -= OnSameInstrumentConnectedChanged;

            base.SetInactive();
        }

        /// <summary>
        /// Called when the live or disconnected mode of the instrument changes
        /// </summary>
        private void OnSameInstrumentConnectedChanged(object sender, EventArgs e)
        {
            // Only visibility depends on live communication, so the brush properties are not
            // refreshed here.
            UpdateVisibility();
        }

        private void OnFittingDataChanged(object sender, FittingDataChangedEventArgs e)
        {
            // Only a preset change triggers a recompute; other fitting-data changes are ignored by
            // this view model.
            if (e.CurrentPresetChanged)
            {
                OnUpdateUIState();
            }
        }

        /// <summary>
        /// Called when realtime capture collection is created or loaded.
        /// </summary>
        private void RealTimeCaptureManager_CaptureCompositeBulkReplacementCompleted(object sender, EventArgs e)
        {
            // The manager is fetched again because the collection instances themselves are
            // replaced, so the old references must be swapped for the new ones.
            var captureManager = RealTimeProvider.CaptureManager_GetCaptureManager();
            if (captureManager != null)
            {
                RealTimeCaptureCollection = captureManager.CompositeDataCollection;
                if (ShowLastSixCaptures)
                {
                    LastSixRealTimeCaptures = captureManager.GetLastSixCompositeDataCollection(FittingSide);
                }
            }
        }


        /// <summary>
        /// Called when the realtime settings status updated
        /// </summary>
        /// <param name="o">The object responsible for the change</param>
        /// <param name="e">Not used</param>
        private void OnUpdateUIStateHandler(object o, EventArgs e)
        {
            OnUpdateUIState();
        }

        /// <summary>
        /// Centralises updates to properties which derive their value from multiple inputs
        /// </summary>
        private void OnUpdateUIState()
        {
            // Logged before and after the recompute so the resulting visibility per side can be
            // traced.
            BasicLogManager.GetLogger(nameof(RealTimeViewModel))
                .Info($"Refreshing real time graph status for {Side}");

            //Early exit to prevent crashes
            if (_fittingInstrument.VirtualHearingAid == null)
            {
                // Without a virtual hearing aid only RealTimeVisible is forced off;
                // RealTimeCapturesVisible and ShowStandardGraphsDueToSpeechMapping keep their
                // previous values.
                RealTimeVisible = false;
                return;
            }

            bool realTimeRequested = RealTimeProvider.Mediator_IsRealTimeRequested;
            bool relevantSide = CurrentSide.IsSideIncluded(Side);
            bool realTimeViewVisible = RealTimeProvider.Mediator_IsRealTimeViewPresented;
            bool realtimeRunningForRelevantSide = RealTimeProvider.Mediator_RealTimeRunningSide.IsSideIncluded(Side);
            bool hideRealTimeSignalForThisSide = RealTimeProvider.Mediator_IsRealTimeIgnoredSide.IsSideIncluded(Side);

            // Every condition must hold. Example: requested, Right included in CurrentSide, view
            // presented, but running side is Left only: realtimeRunningForRelevantSide is false
            // for Right, so the result is false. An ignored side that includes Right also forces
            // false.
            RealTimeVisible = realTimeRequested && relevantSide && realTimeViewVisible && realtimeRunningForRelevantSide && !hideRealTimeSignalForThisSide;
            // Captures depend only on side relevance and view presentation, not on whether
            // real-time is requested or running.
            RealTimeCapturesVisible = relevantSide && realTimeViewVisible;
            ShowStandardGraphsDueToSpeechMapping = realTimeViewVisible;
            
            BasicLogManager.GetLogger(nameof(RealTimeViewModel)).Info($"Real time graph for {Side} visible: {RealTimeVisible}");
        }

        public bool ShowStandardGraphsDueToSpeechMapping
        {
            get { return _showStandardGraphsDueToSpeechMapping; }
            set { SetProperty(ref _showStandardGraphsDueToSpeechMapping, value); }
        }

        public bool RealTimeCapturesVisible
        {
            get { return _realTimeCapturesVisible; }
            set { SetProperty(ref _realTimeCapturesVisible, value); }
        }

        /// <summary>
        /// Private and not raised itself; assigning it refreshes the six visibility flags, which
        /// start from this value, and the six brushes.
        /// </summary>
        private bool RealTimeVisible
        {
            get { return _realTimeVisible; }
            set
            {
                _realTimeVisible = value;
                UpdateVisibility();
                UpdateBrushes();
            }
        }


        /// <summary>
        /// Called whenever the data type to display (input, output) has changed
        /// </summary>
        private void OnDataCaptureModeChanged(object sender, EventArgs e)
        {
            // Capture mode feeds the visibility getters directly, so both groups of notifications
            // are raised.
            UpdateVisibility();
            UpdateBrushes();
        }

        private void OnDisplayStyleChanged(object sender, EventArgs e)
        {
            // Display style decides bars versus lines versus cylinders and which brush each
            // property returns.
            UpdateVisibility();
            UpdateBrushes();
        }

        /// <summary>
        /// The strings must match the public property names exactly, or bound views will not
        /// re-read the changed property.
        /// </summary>
        private void UpdateVisibility()
        {
            OnPropertyChanged("InputBarsVisible");
            OnPropertyChanged("GainBarsVisible");
            OnPropertyChanged("OutputBarsVisible");
            OnPropertyChanged("InputLinesVisible");
            OnPropertyChanged("OutputLinesVisible");
            OnPropertyChanged("MaxLevelIndicatorsVisible");
        }

        /// <summary>
        /// Notifies the six brush properties so the view re-reads style- and side-dependent
        /// brushes.
        /// </summary>
        private void UpdateBrushes()
        {
            OnPropertyChanged("InputBrushBar");
            OnPropertyChanged("GainBrushBar");
            OnPropertyChanged("AttenuationBrushBar");
            OnPropertyChanged("MaxMarkBrush");
            OnPropertyChanged("InputBrushLine");
            OnPropertyChanged("GainBrushLine");
        }

        /// <summary>
        /// Called when a new realtime data is received and update properties accordingly
        /// </summary>
        private void OnRealTimeDataAvailable(object sender, RealTimeDataAvailableEventArgs eventArgs)
        {
            // Frames for the other side are dropped, so each instance only shows its own side's
            // data.
            if (Side != eventArgs.Side)
            {
                return;
            }

            RealTimeDataFrame = eventArgs.RealTimeData;
        }
        #endregion

        #region Fitting Methods

        #region Graph style configuration

        /// <summary>
        /// Starts from RealTimeVisible and any failing check forces false. Visible only in Input or
        /// InputAndGain capture mode, in a style other than Lines or Cylinders3D, and while the
        /// instrument can communicate live. A missing capture manager returns false at once.
        /// </summary>
        public bool InputBarsVisible
        {
            get
            {
                bool isVisible = RealTimeVisible;
                var captureManager = RealTimeProvider.CaptureManager_GetCaptureManager();
                if (captureManager == null)
                {
                    return false;
                }

                if ((captureManager.DataCaptureMode != RealTimeDataType.InputAndGain)
                    && (captureManager.DataCaptureMode != RealTimeDataType.Input))
                {
                    isVisible = false;
                }

                if ((RealTimeProvider.DisplayManager_DisplayStyle == FittingSoundViewDisplayStyle.Lines)
                    || (RealTimeProvider.DisplayManager_DisplayStyle == FittingSoundViewDisplayStyle.Cylinders3D))
                {
                    isVisible = false;
                }

                if (!_fittingInstrument.CanCommunicateWithLiveInstrument)
                {
                    isVisible = false;
                }

                return isVisible;
            }
        }

        /// <summary>
        /// Same checks as InputBarsVisible, except gain bars need InputAndGain mode exactly.
        /// </summary>
        public bool GainBarsVisible
        {
            get
            {
                bool isVisible = RealTimeVisible;
                var captureManager = RealTimeProvider.CaptureManager_GetCaptureManager();
                if (captureManager == null)
                {
                    return false;
                }

                if (captureManager.DataCaptureMode != RealTimeDataType.InputAndGain)
                {
                    isVisible = false;
                }

                if ((RealTimeProvider.DisplayManager_DisplayStyle == FittingSoundViewDisplayStyle.Lines)
                    || (RealTimeProvider.DisplayManager_DisplayStyle == FittingSoundViewDisplayStyle.Cylinders3D))
                {
                    isVisible = false;
                }

                if (!_fittingInstrument.CanCommunicateWithLiveInstrument)
                {
                    isVisible = false;
                }

                return isVisible;
            }
        }

        /// <summary>
        /// Output bars appear only in Output capture mode, with the same style and
        /// live-communication checks as the other bars.
        /// </summary>
        public bool OutputBarsVisible
        {
            get
            {
                bool isVisible = RealTimeVisible;
                var captureManager = RealTimeProvider.CaptureManager_GetCaptureManager();
                if (captureManager == null)
                {
                    return false;
                }

                if (captureManager.DataCaptureMode != RealTimeDataType.Output)
                {
                    isVisible = false;
                }

                if ((RealTimeProvider.DisplayManager_DisplayStyle == FittingSoundViewDisplayStyle.Lines)
                    || (RealTimeProvider.DisplayManager_DisplayStyle == FittingSoundViewDisplayStyle.Cylinders3D))
                {
                    isVisible = false;
                }

                if (!_fittingInstrument.CanCommunicateWithLiveInstrument)
                {
                    isVisible = false;
                }

                return isVisible;
            }
        }

        /// <summary>
        /// Hidden in Output mode and in any style but Lines. Example: InputAndGain with Lines shows
        /// input lines, and OutputLinesVisible is also true, since it only rejects Input mode.
        /// </summary>
        public bool InputLinesVisible
        {
            get
            {
                bool isVisible = RealTimeVisible;
                var captureManager = RealTimeProvider.CaptureManager_GetCaptureManager();
                if (captureManager == null)
                {
                    return false;
                }

                if (captureManager.DataCaptureMode == RealTimeDataType.Output)
                {
                    isVisible = false;
                }

                if (RealTimeProvider.DisplayManager_DisplayStyle != FittingSoundViewDisplayStyle.Lines)
                {
                    isVisible = false;
                }

                if (!_fittingInstrument.CanCommunicateWithLiveInstrument)
                {
                    isVisible = false;
                }

                return isVisible;
            }
        }

        /// <summary>
        /// Hidden only in Input mode, so both Output and InputAndGain show output lines when the
        /// style is Lines.
        /// </summary>
        public bool OutputLinesVisible
        {
            get
            {
                bool isVisible = RealTimeVisible;
                var captureManager = RealTimeProvider.CaptureManager_GetCaptureManager();
                if (captureManager == null)
                {
                    return false;
                }

                if (captureManager.DataCaptureMode == RealTimeDataType.Input)
                {
                    isVisible = false;
                }

                if (RealTimeProvider.DisplayManager_DisplayStyle != FittingSoundViewDisplayStyle.Lines)
                {
                    isVisible = false;
                }

                if (!_fittingInstrument.CanCommunicateWithLiveInstrument)
                {
                    isVisible = false;
                }

                return isVisible;
            }
        }

        /// <summary>
        /// Unlike the other flags this one does not consult the capture manager; only the Bars
        /// style, live communication and RealTimeVisible matter.
        /// </summary>
        public bool MaxLevelIndicatorsVisible
        {
            get
            {
                bool isVisible = RealTimeVisible;
                if (RealTimeProvider.DisplayManager_DisplayStyle != FittingSoundViewDisplayStyle.Bars)
                {
                    isVisible = false;
                }

                if (!_fittingInstrument.CanCommunicateWithLiveInstrument)
                {
                    isVisible = false;
                }

                return isVisible;
            }
        }

        #endregion

        #region Real-time Data

        /// <summary>
        /// Set only from OnRealTimeDataAvailable; SetProperty raises the notification the graph
        /// binds to.
        /// </summary>
        public IRealTimeDataAcousticView RealTimeDataFrame
        {
            get { return _realTimeDataFrame; }
            private set { SetProperty(ref _realTimeDataFrame, value); }
        }
        #endregion

        #region Brush

        private static Brush _inputBrushCylinder;
        private static Brush _gainBrushCylinderRight;
        private static Brush _gainBrushCylinderLeft;
        private static Brush _attenuationBrushCylinder;
        private static Brush _inputBrushBar;
        private static Brush _gainBrushBarRight;
        private static Brush _gainBrushBarLeft;
        private static Brush _attenuationBrushBar;
        private static Brush _maxMarkBrush;
        private static Brush _maxMarkBrushLeft;
        private static Brush _inputBrushLine;
        private static Brush _gainBrushLineRight;
        private static Brush _gainBrushLineLeft;

        /// <summary>
        /// Horizontal gradient from left to right with the lighter centre stop at 0.67, so the
        /// highlight sits right of the middle and the rims use the edge colour.
        /// </summary>
        private static Brush CreateCylinderBrush(Color edgeColor, Color centerColor)
        {
            var brush = new LinearGradientBrush
            {
                StartPoint = new Point(0, 0),
                EndPoint = new Point(1, 0)
            };
            brush.GradientStops = new GradientStopCollection
            {
                new GradientStop(edgeColor, 0),
                new GradientStop(centerColor, 0.67),
                new GradientStop(edgeColor, 1)
            };
            return brush;
        }

        /// <summary>
        /// Any style other than Bars, including Lines, makes the bar brush properties return
        /// cylinder brushes.
        /// </summary>
        private bool IsBarsStyle => RealTimeProvider.DisplayManager_DisplayStyle == FittingSoundViewDisplayStyle.Bars;

        public Brush InputBrushBar => IsBarsStyle ? _inputBrushBar : _inputBrushCylinder;

        public Brush GainBrushBar
        {
            get
            {
                if (!IsBarsStyle)
                {
                    // Left gets the left cylinder brush; any other side value gets the right one.
                    return Side == Side.Left ? _gainBrushCylinderLeft : _gainBrushCylinderRight;
                }
                return Side == Side.Left ? _gainBrushBarLeft : _gainBrushBarRight;
            }
        }

        public Brush AttenuationBrushBar => IsBarsStyle ? _attenuationBrushBar : _attenuationBrushCylinder;

        /// <summary>
        /// This test checks for Right, so any side other than Right receives the left brush.
        /// </summary>
        public Brush MaxMarkBrush => Side == Side.Right ? _maxMarkBrush : _maxMarkBrushLeft;

        /// <summary>
        /// One line brush for input, shared by both sides and all styles.
        /// </summary>
        public Brush InputBrushLine => _inputBrushLine;

        public Brush GainBrushLine => Side == Side.Right ? _gainBrushLineRight : _gainBrushLineLeft;
        #endregion

        #endregion
    }
}
