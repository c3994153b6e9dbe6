/*
 * Runs the Verify Comfort fitting screen, which plays audiometer tones on one ear at a time. Show
 * builds a verify-loudness graph decorator for each valid side and saves each side's active memory
 * before switching it to the normal preset. It then locks the memory and binaural buttons, moves
 * to a single side that supports the feature, and subscribes to audiometer events. Hide reverses
 * those steps, restores the saved memories and returns to the side that was active on entry. The
 * view model gets delegates that call back here to play, sweep and stop tones, and audiometer
 * events flip its play/stop state on the dispatcher thread.
 */
using System;
using Shared.Framework.MVVM;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.VerifyComfort;
using ProFit.Application.MVC;
using ProFit.Controls.CustomMessageCore;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Communications.Audiometer;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using Zenrovio.Shared.Controls.WPF;

namespace ProFit.Application.Main.Directors.Wpf
{
    public class VerifyComfortDirector : FittingMainDirector
    {
        /// <summary>
        /// This child container is created in CreateViewModel and disposed in Dispose.
        /// </summary>
        private System.ComponentModel.Composition.Hosting.CompositionContainer _container;

        /// <summary>
        /// CreateLowerContent assigns this field, and ActivateCurrentViewModel sets its
        /// DataContext, so the lower content must exist before activation.
        /// </summary>
        private System.Windows.Controls.UserControl _mainPanel;

        /// <summary>
        /// Value of side that was active upon entering verify loudness
        /// </summary>
        private FittingSide _sideThatWasActiveUponEnteringVerifyLoudness;
        /// <summary>
        /// OnPreInstrumentChanged records this before it calls Hide, so that
        /// OnPostInstrumentChanged can re-show the screen after the instrument swap; it is cleared
        /// afterwards.
        /// </summary>
        private bool _overriddenIsShowing;
        
        private readonly ProFit.Framework.Communications.Audiometer.IAudiometerManager _audiometerManager;

        private VerifyComfortViewModel? _verifyComfortViewModel;

        /// <summary>
        /// Holds one decorator per side. InitializeDirector creates one only for a valid side
        /// context, so the entry for an invalid side stays null.
        /// </summary>
        private readonly IPair<IVerifyLoudnessGraphDecorator?> _sideDecorators = new Pair<IVerifyLoudnessGraphDecorator?>();

        public VerifyComfortDirector(ProFitFittingController controller) : base(controller)
        {
            // The manager is fetched once for the lifetime of the director; the null checks
            // elsewhere allow for it being absent.
            _audiometerManager = Controller.CommServices.CommunicationsManager.GetAudiometerManager();
        }

        public override void Show()
        {
            // This stays true for as long as the screen is shown, and Hide sets it back to false.
            State.LockCurrentSideOnInstrumentConnect = true;

            // InitializeDirector rebuilds the decorators only while _Initialized is false, so this
            // call does real work on the first Show and after an instrument change.
            if (!Initialized)
            {
                InitializeDirector();
            }

            // Hide compares this value with the current side and replays the matching side gesture
            // if the selection below moved away from it; Hide then resets it to None.
            _sideThatWasActiveUponEnteringVerifyLoudness = State.CurrentSide;

            _MainGraphDecorator!.RemoveStandardDecorations();

            State.ShowingMonauralOnlyScreen = true;

            // Disable the binaural/single-side mode button so the user won't click it and put the fitter
            // back in a mode that's incompatible with the simulated live verification screens.
            _MainGraphDecorator.SetBinauralSelectEnabled(false);

            // Now that we're disabling/overriding the state of all memory
            // buttons for the current side temporarily, we can assume here
            // that the current signal-processing memory for each side is the
            // current memory per side that the user wants to hear.  Instead,
            // though, we need to adjust the SP memory index per side to
            // the STAR NORMAL preset because the audiometer is using the
            // SP memory index to decide which frequency orders to require as
            // non-zero when the verification tones are requested of it.

            foreach (SideContext context in this.State.SideContexts)
            {
                Side side = context.Side;
                IVerifyLoudnessGraphDecorator? d = this._sideDecorators[side];
                if (d != null)
                {
                    // The user's memory is stored on the decorator before it is overwritten, so
                    // that Hide can put it back.
                    d.ActiveMemoryEnteringVerifyLoudness = context.CurrentPresetIndex;
                    Zenrovio.Shared.Controls.WPF.AsyncHelper.RunSyncWithoutBlockingDispatcher(() => context.SetCurrentPresetIndexAsync((PresetUtils.GetStarNormalPresetIndex(context.VirtualHearingAid))));
                    _MainGraphDecorator.SetEnableStateOfAllMemoryButtons(side.ToFittingSide(), false);
                    // The buttons are both disabled and overridden so that they stay disabled
                    // until Hide enables them and lifts the override.
                    _MainGraphDecorator.SetOverrideEnabledStateOfAllMemoryButtons(side.ToFittingSide(), false, true);
                    d.Decorate();
                }
            }

            // Both results are computed once and shared by every branch of the switch below.
            bool leftDeviceSupportsVerifyComfort = DeviceSupportsVerifyComfort(State.LeftContext.FittingInstrument);
            bool rightDeviceSupportsVerifyComfort = DeviceSupportsVerifyComfort(State.RightContext.FittingInstrument);

            // Moves to one side because the screen is monaural. For example, in Binaural mode with
            // no CROS transmitter, suppose the right aid supports the feature but is open-ear, and
            // the left aid supports it and is not open-ear: then Left is selected. If both are
            // open-ear, Right is selected. If the right aid lacks support, Left is selected
            // without checking the left aid.
            switch (State.CurrentSide)
            {
                case FittingSide.Binaural:
                    // Verify Comfort uses the audiometer so cannot be run if we are in CROS mode
                    if (State.RightContext.FittingInstrument.CrosDeviceType == CrosDeviceType.Transmitter)
                    {
                        Controller.Gesture_SelectRightSideButtonClicked();
                    }
                    else if (State.LeftContext.FittingInstrument.CrosDeviceType == CrosDeviceType.Transmitter)
                    {
                        Controller.Gesture_SelectLeftSideButtonClicked();
                    }
                    else if (rightDeviceSupportsVerifyComfort)
                    {
                        if(!State.RightContext.FittingInstrument.AcousticOptionSideManager.IsOpenEar)
                        {
                            Controller.Gesture_SelectRightSideButtonClicked();
                        }
                        else if (leftDeviceSupportsVerifyComfort && !State.LeftContext.FittingInstrument.AcousticOptionSideManager.IsOpenEar)
                        {
                            Controller.Gesture_SelectLeftSideButtonClicked();
                        }
                        else
                        {
                            Controller.Gesture_SelectRightSideButtonClicked();
                        }
                    }
                    else
                    {
                        Controller.Gesture_SelectLeftSideButtonClicked();
                    }

                    break;

                case FittingSide.Right:
                    // A switch happens only when both sides are fitted, the current side lacks the
                    // feature and the other side has it; otherwise the current side stays as it
                    // is.
                    if (State.SupportedSide == FittingSide.Binaural)
                    {
                        if (!rightDeviceSupportsVerifyComfort && leftDeviceSupportsVerifyComfort)
                        {
                            Controller.Gesture_SelectLeftSideButtonClicked();
                        }
                    }

                    break;

                case FittingSide.Left:
                    if (State.SupportedSide == FittingSide.Binaural)
                    {
                        if (!leftDeviceSupportsVerifyComfort && rightDeviceSupportsVerifyComfort)
                        {
                            Controller.Gesture_SelectRightSideButtonClicked();
                        }
                    }

                    break;
            }

            // Subscribe to the audiometer manager's events
            SubscribeOnAudiometerManagerEvents();

            // This runs after the side switch because the simulated flag is taken from
            // State.CurrentContext.
            UpdateSimulatedLiveState();

            // EnforceSideRules also disables the memory buttons of whichever side is current after
            // the switch.
            EnforceSideRules();

            // Puts the tone controls into the stopped state each time the screen opens.
            _verifyComfortViewModel?.SetPlayTonesStop();

            // reset the selected frequencies one more time prior to the screen showing.
            if (_MainGraphDecorator is WPFMainGraphDecorator)
            {
                WPFMainGraphDecorator graph = _MainGraphDecorator as WPFMainGraphDecorator;
                graph!.LeftGraphViewModel?.VerifyComfort.ClearAllSelectedIndices();
                graph.RightGraphViewModel?.VerifyComfort.ClearAllSelectedIndices();
            }

            // The base Show runs last, once the decorators, side and subscriptions are in place.
            base.Show();
        }

        public override void Hide()
        {
            // While the view is being disposed, Hide returns before any restore step runs.
            if (InspireView.IsDisposing)
            {
                return;
            }

            // This guard means Hide does nothing when the screen is not showing, for example when
            // an instrument changes while another screen is up.
            if (!IsShowing)
            {
                return;
            }

            // Tones are stopped before the decorators restore mute state and remove their
            // decorations.
            _audiometerManager?.StopTones();

            foreach (var d in _sideDecorators)
            {
                d?.RestoreMuteState();
            }

            State.LockCurrentSideOnInstrumentConnect = false;

            foreach (var d in _sideDecorators)
            {
                d?.UnDecorate();
            }

            // For example, if the screen was entered in Binaural and Show moved to Right, the
            // binaural gesture is replayed here. An entry side of None matches no case and changes
            // nothing.
            if (_sideThatWasActiveUponEnteringVerifyLoudness != State.CurrentSide)
            {
                switch (_sideThatWasActiveUponEnteringVerifyLoudness)
                {
                    case FittingSide.Right:
                        Controller.Gesture_SelectRightSideButtonClicked();
                        break;
                    case FittingSide.Binaural:
                        Controller.Gesture_SelectBinauralSideButtonClicked();
                        break;
                    case FittingSide.Left:
                        Controller.Gesture_SelectLeftSideButtonClicked();
                        break;
                }
            }

            // Now, after having disabled the override-restore the sp memory index back to what it was
            // prior to entering verify loudness, restore the enabled state of the memory buttons,
            // and finally, mark as false the override condition that kept the button from enabling.

            foreach (Side side in SideHelper.BinauralSingleSideIterator)
            {
                // Invalid contexts are skipped, and no decorator was built for them.
                SideContext context = State.SideContexts[side];
                if (context.IsValidContext)
                {
                    IVerifyLoudnessGraphDecorator? decorator = this._sideDecorators[side];
                    if(decorator != null)
                    {
                        // Restores the memory that Show saved for this side.
                        Zenrovio.Shared.Controls.WPF.AsyncHelper.RunSyncWithoutBlockingDispatcher(() => context.SetCurrentPresetIndexAsync(decorator!.ActiveMemoryEnteringVerifyLoudness));
                    }
                    else
                    {
                        // With no decorator there is no saved memory, so the current index is set
                        // again unchanged.
                        Zenrovio.Shared.Controls.WPF.AsyncHelper.RunSyncWithoutBlockingDispatcher(() => context.SetCurrentPresetIndexAsync(context.CurrentPresetIndex));
                    }
                    // This is the reverse of the pair in Show: enable the buttons, then lift the
                    // override that kept them disabled.
                    _MainGraphDecorator.SetEnableStateOfAllMemoryButtons(side.ToFittingSide(), true);
                    _MainGraphDecorator.SetOverrideEnabledStateOfAllMemoryButtons(side.ToFittingSide(), true, false);
                    if (decorator != null)
                    {
                        // The saved value is reset to 0 once it has been used; Show records a new
                        // one on each entry.
                        decorator.ActiveMemoryEnteringVerifyLoudness = 0;
                    }
                }
            }

            _MainGraphDecorator!.SetBinauralSelectEnabled(true);

            UnsubscribeOnAudiometerManagerEvents();

            base.Hide();
            // This flag is cleared only after the base Hide has run.
            State.ShowingMonauralOnlyScreen = false;

            _sideThatWasActiveUponEnteringVerifyLoudness = FittingSide.None;

            // Restores the graph layout for this director's graph type, which is VerifyLoudness.
            if (this._MainGraphDecorator is WPFMainGraphDecorator)
            {
                (_MainGraphDecorator as WPFMainGraphDecorator)!.ShowGraphsBasedOnCurrentViewType(GetFittingGraphType());
            }
        }

        public override void Dispose()
        {
            _container?.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// Turns off the listed features while this screen is active; every other feature is
        /// decided by the base class.
        /// </summary>
        public override bool IsFeatureAvailable(FittingFeatures feature)
        {
            switch (feature)
            {
                case FittingFeatures.Amplification:
                case FittingFeatures.ProgramDropDown:
                case FittingFeatures.InSituMeasurements:
                case FittingFeatures.BinauralToggle:
                case FittingFeatures.FeedbackCancellation:
                case FittingFeatures.MPO:
                case FittingFeatures.PersonalizeAndSaveSettings:
                case FittingFeatures.VolumeControl:
                case FittingFeatures.OneTouch:
                case FittingFeatures.PerceptionModeler:
                case FittingFeatures.PerceptionModelerMultiStateSearch:
                    return false;
                default:
                    return base.IsFeatureAvailable(feature);
            }
        }

        /// <summary>
        /// Binaural operation is never offered; FeatureSupportedSide reports which sides can run
        /// the screen.
        /// </summary>
        public override bool BinauralSupported => false;
        public override FittingSide FeatureSupportedSide
        {
            get
            {
                bool leftSupportsIt = DeviceSupportsVerifyComfort(State.LeftContext.FittingInstrument);
                bool rightSupportsIt = DeviceSupportsVerifyComfort(State.RightContext.FittingInstrument);

                // For example, if the left instrument supports VerifyLoudness and the right one
                // does not, Left is returned, and ShowRightSideGraph then becomes false.
                if (leftSupportsIt && rightSupportsIt)
                {
                    return FittingSide.Binaural;
                }

                if (leftSupportsIt)
                {
                    return FittingSide.Left;
                }

                if (rightSupportsIt)
                {
                    return FittingSide.Right;
                }

                return FittingSide.None;
            }
        }

        /// <summary>
        /// Binaural includes both sides, so both graphs show when both instruments support the
        /// feature.
        /// </summary>
        public override bool ShowLeftSideGraph => FeatureSupportedSide.IsSideIncluded(FittingSide.Left);
        public override bool ShowRightSideGraph => FeatureSupportedSide.IsSideIncluded(FittingSide.Right);

        protected override void EnforceSideRules()
        {
            base.EnforceSideRules();

            // This runs after the base rules, so the current side's memory buttons end up disabled
            // whatever the base class set.
            _MainGraphDecorator!.SetEnableStateOfAllMemoryButtons(State.CurrentSide, false);
        }

        protected override string GetTitle()
        {
            return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.String_FITTINGFEATURE_VERIFY_COMFORT);
        }

        protected override FittingGraphType GetFittingGraphType()
        {
            return FittingGraphType.VerifyLoudness;
        }

        protected override System.Windows.FrameworkElement CreateLowerContent()
        {
            _mainPanel = new VerifyComfortView();
            return _mainPanel;
        }

        /// <summary>
        /// Builds the view model from a child container and wires its buttons to this director.
        /// West and East map to PlayTonesAsync(true) and PlayTonesAsync(false), and each sweep
        /// button sets the audiometer's SweepSpeed.
        /// </summary>
        protected override object CreateViewModel(IServiceProvider serviceProvider)
        {
            _container = _Controller.CreateFittingChildContainer(serviceProvider as DataContextServiceProvider);
            _verifyComfortViewModel = _container.GetExportedValue<VerifyComfortViewModel>();

            _verifyComfortViewModel.AudiometerManager = _audiometerManager;
            _verifyComfortViewModel.PlayToneWest = async () => await PlayTonesAsync(true);
            _verifyComfortViewModel.PlayToneEast = async () => await PlayTonesAsync(false);
            _verifyComfortViewModel.SetSweepSlow = () => SetSweepSpeed(SweepSpeed.Slow);
            _verifyComfortViewModel.SetSweepMedium = () => SetSweepSpeed(SweepSpeed.Medium);
            _verifyComfortViewModel.SetSweepFast = () => SetSweepSpeed(SweepSpeed.Fast);
            _verifyComfortViewModel.StopPlayingTones = StopPlayingTones;

            _verifyComfortViewModel.SetPlayTonesStop();

            return _verifyComfortViewModel;
        }

        /// <summary>
        /// This is null whenever the base view model is not a VerifyComfortViewModel.
        /// </summary>
        private VerifyComfortViewModel? CurrentViewModel => base.CurrentViewModel as VerifyComfortViewModel;

        protected override void ActivateCurrentViewModel()
        {
            if (CurrentViewModel != null)
            {
                CurrentViewModel.IsActive = true;
            }
            // The DataContext is assigned even when CurrentViewModel is null, which leaves the
            // panel without a bound model.
            _mainPanel!.DataContext = CurrentViewModel;

            base.ActivateCurrentViewModel();
        }

        protected override void DeActivateCurrentViewModel()
        {
            if (CurrentViewModel != null)
            {
                CurrentViewModel.IsActive = false;
            }
        }

        /// <summary>
        /// Always returns false, so circuit compatibility never blocks this screen.
        /// </summary>
        protected override bool AreCircuitsIncompatible()
        {
            return false;
        }

        /// <summary>
        /// Initializes the Verify Loudness director.
        /// </summary>
        protected override void InitializeDirector()
        {
            if (!_Initialized)
            {
                // The old decorators are dropped before the rebuild, so an instrument change
                // cannot leave a decorator from the previous instruments in place.
                if (_sideDecorators.Any())
                {
                    _sideDecorators.Left = null;
                    _sideDecorators.Right = null;
                }

                foreach (SideContext context in State!.SideContexts)
                {
                    IVerifyLoudnessGraphDecorator? decorator = null;
                    if (context.IsValidContext)
                    {
                        decorator = _MainGraphDecorator!.CreateVerifyLoudnessDecorator(context.Side, this._audiometerManager, this.VisualCuesMediatorManager, this.BeginInvoke);
                    }
                    this._sideDecorators[context.Side] = decorator;
                }

                _Initialized = true;

                // The decorators are linked to each other only when both contexts are valid; with
                // one valid side, neither decorator gets a partner.
                if (State.LeftContext.IsValidContext && State.RightContext.IsValidContext)
                {
                    _sideDecorators.Left!.SetOtherSideDecorator(_sideDecorators.Right!);
                    _sideDecorators.Right!.SetOtherSideDecorator(_sideDecorators.Left!);
                }
            }

            base.InitializeDirector();
        }

        protected override void OnPreInstrumentChanged(object? sender, EventArgs e)
        {
            base.OnPreInstrumentChanged(sender, e);
            _overriddenIsShowing = IsShowing;
            // Hide runs before the instrument changes, so its restore steps act on the outgoing
            // instruments' contexts.
            this.Hide();
        }

        protected override void OnPostInstrumentChanged(object? sender, EventArgs e)
        {
            // Clearing the flag forces InitializeDirector to build fresh decorators for the new
            // instruments.
            _Initialized = false;
            InitializeDirector();
            if (IsShowing || _overriddenIsShowing)
            {
                Show();
            }

            _overriddenIsShowing = false;
            // The simulated flag is refreshed because the new instrument's source may be live or
            // not.
            UpdateSimulatedLiveState();
        }

        private void SetSweepSpeed(SweepSpeed speed)
        {
            if (_audiometerManager != null)
            {
                _audiometerManager.SweepSpeed = speed;
            }
        }

        /// <summary>
        /// A null instrument counts as unsupported; otherwise the VerifyLoudness feature check
        /// decides.
        /// </summary>
        private static bool DeviceSupportsVerifyComfort(IFittingInstrument fittingInstrument)
        {
            return fittingInstrument != null
                   && FittingModel.InstrumentSupportsFeature(fittingInstrument, FittingFeatures.VerifyLoudness);
        }

        /// <summary>
        /// Tones play only when GetLiveSide finds at least one side; otherwise the monaural-only
        /// message box is shown. The decorator for the side given by ForceMonaural(Side.Right)
        /// fills the frequencies and levels through ref, and an empty frequency list means nothing
        /// is played. Levels are sent in dB HL at the manager's current sweep speed.
        /// </summary>
        private async Task PlayTonesAsync(bool isPlayDirectionWest)
        {
            if (GetLiveSide(State!) != FittingSide.None)
            {
                int[] frequencies = [];
                double[] levels = [];
                _sideDecorators[State.CurrentSide.ForceMonaural(Side.Right)]!.PrepareToPlayTones(isPlayDirectionWest, ref frequencies, ref levels);
                if (frequencies.Length == 0)
                {
                    return;
                }

                SideContext context = (SideContext)State.CurrentContext;
                if (_audiometerManager != null)
                {
                    // The negation of isLive is passed first, which matches how
                    // UpdateSimulatedLiveState derives the simulated flag.
                    bool isLive = context.ContextInitializeInstrumentSource.IsLiveOrCloud();
                    await _audiometerManager.StartPlayingTonesAsync(
                        !isLive,
                        State.CurrentSide.ToSide(),
                        frequencies,
                        levels,
                        _audiometerManager.SweepSpeed,
                        AudiometerLevelUnit.DbHL);
                }
            }
            else
            {
                SimpleCustomWpfMessageBox.Show(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.String_FIT_MONAURAL_ONLY),
                    UITranslator.GetString(ProFitStringEnums.ProFitStringKeys
                        .String_FITTINGFEATURE_VERIFY_COMFORT),
                    MessageBoxButtons.OK,
                    CustomMessageBoxIcon.None,
                    string.Empty,
                    null);
            }
        }

        private void StopPlayingTones()
        {
            // The view model's tone controls are disabled before the audiometer is told to stop.
            _verifyComfortViewModel?.DisableToneControls();
            _audiometerManager?.StopTones();
        }

        /// <summary>
        /// Adds each single side of the current side whose instrument can talk to a live device.
        /// For example, in Binaural mode with only the left instrument live, the result is Left;
        /// with neither live, it is None.
        /// </summary>
        private FittingSide GetLiveSide(FittingModel fitting)
        {
            var side = FittingSide.None;
            foreach (Side singleSide in NGConvertUtils.GetDormerex2SingleSideIterator(State.CurrentSide))
            {
                if (fitting.FittingInstruments[singleSide].CanCommunicateWithLiveInstrument)
                {
                    side = side.AddSide(singleSide);
                }
            }
            return side;
        }

        private void AudiometerManager_TonesStarting(object sender, TonePresentationEventArgs e)
        {
            // Cross-thread issue! Handling an event to this director almost always originates from a different thread, so marshal if necessary.
            if (BeginInvoke.InvokeRequired)
            {
                BeginInvoke.BeginInvoke(() => AudiometerManager_TonesStarting(sender, e));
                return;
            }

            _verifyComfortViewModel?.SetPlayTonesStart();
        }

        private void AudiometerManager_TonesFinished(object sender, TonePresentationEventArgs e)
        {
            // Cross-thread issue! Handling an event to this director almost always originates from a different thread, so marshal if necessary.
            if (BeginInvoke.InvokeRequired)
            {
                BeginInvoke.BeginInvoke(() => AudiometerManager_TonesFinished(sender, e));
                return;
            }

            _verifyComfortViewModel?.SetPlayTonesStop();
        }

        /// <summary>
        /// Show subscribes and Hide unsubscribes, so the two must stay paired for each handler to
        /// be attached exactly once.
        /// </summary>
        private void SubscribeOnAudiometerManagerEvents()
        {
            if (_audiometerManager != null)
            {
                _audiometerManager.TonesStarting += AudiometerManager_TonesStarting;
                _audiometerManager.TonesFinished += AudiometerManager_TonesFinished;
                _audiometerManager.CommunicationFailureOccurred += AudiometerManagerOnCommunicationFailureOccurred;
            }
        }

        private void AudiometerManagerOnCommunicationFailureOccurred(object? sender, CommunicationFailureEventArgs e)
        {
            // Communication failures are passed to the controller along with the side they
            // occurred on.
            Controller.HandleExceptionIfNeeded(e.Side, e.CommunicationException);
        }

        private void UnsubscribeOnAudiometerManagerEvents()
        {
            if (_audiometerManager != null)
            {
                _audiometerManager.TonesStarting -= AudiometerManager_TonesStarting;
                _audiometerManager.TonesFinished -= AudiometerManager_TonesFinished;
                _audiometerManager.CommunicationFailureOccurred -= AudiometerManagerOnCommunicationFailureOccurred;
            }
        }

        /// <summary>
        /// Simulated is true when the current context is a side context that is invalid or not
        /// live/cloud. It is false when the context is live, or when the context is not an
        /// ISideFittingContext at all.
        /// </summary>
        protected void UpdateSimulatedLiveState()
        {
            if (_audiometerManager != null)
            {
                _audiometerManager.Simulated = State.CurrentContext is ISideFittingContext context && (!context.IsValidContext || !context.ContextInitializeInstrumentSource.IsLiveOrCloud());
            }
        }
    }
}
