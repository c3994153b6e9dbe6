/*
 * Drives an in-situ audiometer view for the left and right instruments. Button commands and arrow
 * keys go to the manager for the side reported by the side provider, and the commands are repeated
 * on the opposite manager when CrosTransmitterSide is not None. It presents and stops tones with a
 * flashing presentation border and applies measured thresholds to the fitting. SetActive
 * subscribes to manager, instrument, side-change, timer and key events, and SetInactive stops the
 * tone before removing the same handlers. Tone timing is spread across StartPresentToneAsync,
 * StopPresentTone, two DispatcherTimers and a thread-pool Timer, which share the tone flags.
 * RefreshControls re-evaluates every command and derived property after each change.
 */
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.AcousticOptions;
using ProFit.Controls.CustomMessageCore;
using ProFit.Controls.General.WPF.BinauralConfirmationDialog;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Communications.Audiometer;
using ProFit.Framework.Communications.FittingInterfacesAndTypes;
using ProFit.Framework.Communications;
using ProFit.Framework.Components;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using Zenrovio.Shared.Controls.WPF;
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;
using ProFitStringEnums;

namespace ProFit.Application.FittingViews.Audiometer
{
    /// <summary>
    /// View model for the Audiometer view.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class AudiometerViewModel : BinauralFittingViewModel
    {
        #region Private fields

        /// <summary>
        /// Runs only for pulsed presentations. Every 200 ms it toggles the border and decides when
        /// the tone and the border may stop.
        /// </summary>
        private readonly DispatcherTimer _pulseToneChangeBorderTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(0.20) };
        /// <summary>
        /// Runs only for non-pulsed presentations. Every 500 ms it checks whether a release was
        /// requested; until then the border stays on.
        /// </summary>
        private readonly DispatcherTimer _nonPulseToneChangeBorderTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(0.50) };
        private readonly ICurrentSideProvider _currentSideProvider;

        /// <summary>
        /// Backing field for TalkToPatientChecked. While it is true, every CanExecute method
        /// returns false, CanPresentTone is false and KeyPressed ignores keys.
        /// </summary>
        private bool _talkToPatientChecked;
        /// <summary>
        /// Set when a presentation starts. It is cleared by StopToneAsync or by the manager's
        /// ToneFinished event. While it is true, StartPresentToneAsync returns at once.
        /// </summary>
        private bool _toneIsPlaying;
        /// <summary>
        /// Starts as true so the first start request is accepted. A start clears it, and
        /// StopToneAsync or a non-pulsed tick sets it again. The pulsed border may only stop once
        /// it is true.
        /// </summary>
        private bool _userStoppedTone = true;
        /// <summary>
        /// One-shot Timer created for each pulsed presentation. It fires once after 1100 ms, and
        /// its callback runs on a thread-pool thread rather than the dispatcher.
        /// </summary>
        private Timer _pulsedToneStopToneTimer;
        /// <summary>
        /// Border toggles still owed for a pulsed tone. It is set to 5 at start, so at 200 ms per
        /// tick the border flashes for at least about one second.
        /// </summary>
        private int _minimumTicksRemaining;
        /// <summary>
        /// Release request set by StopPresentTone and cleared at each start. The timers act on it;
        /// nothing stops the tone directly when it is set.
        /// </summary>
        private bool _userStoppingTone;
        /// <summary>
        /// Becomes true when the 1100 ms one-shot fires. PulseTimer_Tick will not stop a pulsed
        /// tone before then.
        /// </summary>
        private bool _minimumTonesPlayed;
        private AudiometerViewType _viewType;
        /// <summary>
        /// Pulsed mode is kept separately per side; IsCurrentSidePulsed picks the field that
        /// matches CurrentSide.
        /// </summary>
        private bool _isLeftPulsed;
        private bool _isRightPulsed;

        #endregion

        #region Commands

        public ICommand IncreaseFrequencyCommand { get; }
        public ICommand DecreaseFrequencyCommand { get; }
        public ICommand IncreaseLevelCommand { get; }
        public ICommand DecreaseLevelCommand { get; }
        public ICommand BestFitCommand { get; }
        public ICommand UpdateTargetsCommand { get; }
        public ICommand ResetCommand { get; }

        #endregion

        #region Constructor

        /// <summary>
        /// MEF constructor. It stores both side managers and wires each command to an
        /// Execute/CanExecute pair. Nothing is subscribed here; that happens in SetActive.
        /// </summary>
        [ImportingConstructor]
        public AudiometerViewModel(
            IFittingViewModelContext context,
            ICurrentSideProvider currentSideProvider,
            InSituAudiometerManager leftAudiometerManager,
            InSituAudiometerManager rightAudiometerManager,
            LaunchAcousticOptionsViewModel launchAcousticOptionsViewModel)
            : base(context)
        {
            _currentSideProvider = currentSideProvider;
            InSituAudiometerLeftManager = leftAudiometerManager;
            InSituAudiometerRightManager = rightAudiometerManager;

            IncreaseFrequencyCommand = new DelegateCommand(ExecuteIncreaseFrequency, CanExecuteIncreaseFrequency);
            DecreaseFrequencyCommand = new DelegateCommand(ExecuteDecreaseFrequency, CanExecuteDecreaseFrequency);
            IncreaseLevelCommand = new DelegateCommand(ExecuteIncreaseLevel, CanExecuteIncreaseLevel);
            DecreaseLevelCommand = new DelegateCommand(ExecuteDecreaseLevel, CanExecuteDecreaseLevel);
            BestFitCommand = new DelegateCommand(ExecuteBestFit, CanExecuteBestFit);
            UpdateTargetsCommand = new DelegateCommand(ExecuteUpdateTargets, CanExecuteUpdateTargets);
            ResetCommand = new DelegateCommand(ExecuteReset, CanExecuteReset);

            // Pulsed mode defaults to on for each side whose manager was supplied, and to off when
            // the manager is null.
            _isLeftPulsed = InSituAudiometerLeftManager != null;
            _isRightPulsed = InSituAudiometerRightManager != null;
        }

        /// <summary>
        /// Resets the view on each activation. Setting ViewType pushes the curve mode to both
        /// managers. Setting TalkToPatientChecked to false passes the counsel state to both
        /// managers and refreshes the controls. The base activation runs last.
        /// </summary>
        protected override void SetActive()
        {
            ViewType = AudiometerViewType.Threshold;
            SubscribeEventHandlers();
            DisplaySpeechSpectrum = false;
            TalkToPatientChecked = false;

            base.SetActive();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Handlers are added only for sides included in SupportedSide. UnsubscribeEventHandlers
        /// checks the same condition, so a side's handlers are removed only if it is still included
        /// at that time. Key-down handling is registered through a static call on
        /// InSituAudiometerManager rather than on a side manager.
        /// </summary>
        private void SubscribeEventHandlers()
        {
            if (SupportedSide.IsSideIncluded(FittingSide.Left))
            {
                SubscribeInSituHandlers(InSituAudiometerLeftManager);
                SubscribeAudiometerManagerEvents(InSituAudiometerLeftManager.GetAudiometerManager());
                Instruments.Left.LiveDisconnectedModeChanged += FittingInstrument_LiveDisconnectedModeChanged;
            }

            if (SupportedSide.IsSideIncluded(FittingSide.Right))
            {
                SubscribeInSituHandlers(InSituAudiometerRightManager);
                SubscribeAudiometerManagerEvents(InSituAudiometerRightManager.GetAudiometerManager());
                Instruments.Right.LiveDisconnectedModeChanged += FittingInstrument_LiveDisconnectedModeChanged;
            }

            _currentSideProvider.CurrentSideChanged += CurrentSideProvider_CurrentSideChanged;
            _nonPulseToneChangeBorderTimer.Tick += NonPulseTimer_Tick;
            _pulseToneChangeBorderTimer.Tick += PulseTimer_Tick;
            InSituAudiometerManager.SubscribeToKeyDownEvent(KeyPressed);
        }

        /// <summary>
        /// BestFitEnabledChanged, ChangeTargetsEnabledChanged, RefreshAudiogram and
        /// EvaluateRangeAndCurveExtentReached all lead to RefreshControls. Only TonePresented
        /// starts a presentation.
        /// </summary>
        private void SubscribeInSituHandlers(InSituAudiometerManager manager)
        {

            manager.EvaluateRangeAndCurveExtentReached += InSituAudiometerManager_EvaluateRangeAndCurveExtentReached;
            manager.BestFitEnabledChanged += InSituAudiometerManager_SomethingChanged;
            manager.ChangeTargetsEnabledChanged += InSituAudiometerManager_SomethingChanged;
            manager.TonePresented += InSituAudiometerManager_TonePresented;
            manager.RefreshAudiogram += InSituAudiometerManager_RefreshAudiogram;
        }


        /// <summary>
        /// Mirrors SubscribeEventHandlers. The timer Tick handlers are detached, and any pending
        /// pulsed-stop Timer is disposed. SetInactive stops the tone and border before calling
        /// this, while the handlers are still attached.
        /// </summary>
        private void UnsubscribeEventHandlers()
        {
            _nonPulseToneChangeBorderTimer.Tick -= NonPulseTimer_Tick;
            _pulseToneChangeBorderTimer.Tick -= PulseTimer_Tick;
            _pulsedToneStopToneTimer?.Dispose();
            InSituAudiometerManager.UnsubscribeFromKeyDownEvent(KeyPressed);
            _currentSideProvider.CurrentSideChanged -= CurrentSideProvider_CurrentSideChanged;

            if (SupportedSide.IsSideIncluded(FittingSide.Left))
            {
                UnSubscribeInSituHandlers(InSituAudiometerLeftManager);
                UnsubscribeAudiometerManagerEvents(InSituAudiometerLeftManager.GetAudiometerManager());
                Instruments.Left.LiveDisconnectedModeChanged -= FittingInstrument_LiveDisconnectedModeChanged;
            }

            if (SupportedSide.IsSideIncluded(FittingSide.Right))
            {
                UnSubscribeInSituHandlers(InSituAudiometerRightManager);
                UnsubscribeAudiometerManagerEvents(InSituAudiometerRightManager.GetAudiometerManager());
                Instruments.Right.LiveDisconnectedModeChanged -= FittingInstrument_LiveDisconnectedModeChanged;
            }
        }


        private void UnSubscribeInSituHandlers(InSituAudiometerManager manager)
        {
            manager.EvaluateRangeAndCurveExtentReached -=
                InSituAudiometerManager_EvaluateRangeAndCurveExtentReached;
            manager.BestFitEnabledChanged -= InSituAudiometerManager_SomethingChanged;
            manager.ChangeTargetsEnabledChanged -= InSituAudiometerManager_SomethingChanged;
            manager.TonePresented -= InSituAudiometerManager_TonePresented;
            manager.RefreshAudiogram -= InSituAudiometerManager_RefreshAudiogram;

        }

        /// <summary>
        /// GetAudiometerManager may return null, in which case ToneFinished is not watched for that
        /// side. The unsubscribe method below applies the same check.
        /// </summary>
        private void SubscribeAudiometerManagerEvents(IAudiometerManager audiometerManager)
        {
            if (audiometerManager != null)
            {
                audiometerManager.ToneFinished += AudiometerViewModel_ToneFinished;
            }
        }

        private void UnsubscribeAudiometerManagerEvents(IAudiometerManager audiometerManager)
        {
            if (audiometerManager != null)
            {
                audiometerManager.ToneFinished -= AudiometerViewModel_ToneFinished;
            }
        }

        /// <summary>
        /// Blocks on the async stop through AsyncHelper.RunSync, so the tone and border are already
        /// stopped when the handlers are removed and the base deactivates.
        /// </summary>
        protected override void SetInactive()
        {
            AsyncHelper.RunSync(async () => await StopToneAndBorderAsync());
            UnsubscribeEventHandlers();
            base.SetInactive();
        }

        /// <summary>
        /// A frequency increase is sent as a right-arrow step. With a CROS transmitter side set,
        /// the same step is repeated on the opposite manager when one exists.
        /// </summary>
        private void ExecuteIncreaseFrequency(object o)
        {
            CurrentInSituAudiometerManager.HandleRightArrow();
            if (CrosTransmitterSide != FittingSide.None)
            {
                OppositeInSituAudiometerManager?.HandleRightArrow();
            }
        }

        /// <summary>
        /// GetCurveExtent returns bit flags. If the MostRight bit is set, masking it out gives
        /// MostRight and the command is disabled; any other value leaves it to the talk-to-patient
        /// check.
        /// </summary>
        private bool CanExecuteIncreaseFrequency(object o)
        {
            if ((((int)CurrentInSituAudiometerManager.GetCurveExtent() &
                   (int)InSituAudiometerManager.CurveExtent.MostRight)) == (int)InSituAudiometerManager.CurveExtent.MostRight)
            {
                return false;
            }

            return !_talkToPatientChecked;
        }

        /// <summary>
        /// A frequency decrease is the left-arrow step, repeated on the opposite manager under the
        /// same CROS condition as the increase.
        /// </summary>
        private void ExecuteDecreaseFrequency(object o)
        {
            CurrentInSituAudiometerManager.HandleLeftArrow();
            if (CrosTransmitterSide != FittingSide.None)
            {
                OppositeInSituAudiometerManager?.HandleLeftArrow();
            }
        }

        /// <summary>
        /// Disabled when the MostLeft bit of the curve extent is set, tested with the same mask
        /// pattern as the increase.
        /// </summary>
        private bool CanExecuteDecreaseFrequency(object o)
        {
            if ((((int)CurrentInSituAudiometerManager.GetCurveExtent() &
                 (int)InSituAudiometerManager.CurveExtent.MostLeft)) == (int)InSituAudiometerManager.CurveExtent.MostLeft)
            {
                return false;
            }

            return !_talkToPatientChecked;
        }

        /// <summary>
        /// A level increase is sent as HandleDownArrow, the same call KeyPressed makes for
        /// Key.Down, so the button and the keyboard move the level the same way.
        /// </summary>
        private void ExecuteIncreaseLevel(object o)
        {
            CurrentInSituAudiometerManager.HandleDownArrow();
            if (CrosTransmitterSide != FittingSide.None)
            {
                OppositeInSituAudiometerManager?.HandleDownArrow();
            }
        }

        /// <summary>
        /// Disabled when the range status has the BottomBorder bit, or when the outside-range
        /// status has MaximalPositiveShift, TriggerLevel or MaximalNegativeShift. Each test masks
        /// out one flag and compares it with that flag, so other set bits do not matter.
        /// </summary>
        private bool CanExecuteIncreaseLevel(object o)
        {
            var currentRangeStatus = CurrentInSituAudiometerManager.GetTonePresentationRangeExtent();
            var currentSidecurveExtent = CurrentInSituAudiometerManager.GetOutsideTonePresentationRange();
            var currentCurveExtent2 = CurrentInSituAudiometerManager.GetCurveExtent();

            if (((int)currentRangeStatus & (int)InSituAudiometerManager.TonePresentationRangeExtent.BottomBorder) ==
                (int)InSituAudiometerManager.TonePresentationRangeExtent.BottomBorder ||
                ((int)currentSidecurveExtent & (int)InSituAudiometerManager.OutsideTonePresentationRange.MaximalPositiveShift) ==
                (int)InSituAudiometerManager.OutsideTonePresentationRange.MaximalPositiveShift ||
                ((int)currentSidecurveExtent & (int)InSituAudiometerManager.OutsideTonePresentationRange.TriggerLevel) ==
                (int)InSituAudiometerManager.OutsideTonePresentationRange.TriggerLevel ||
                ((int)currentSidecurveExtent & (int)InSituAudiometerManager.OutsideTonePresentationRange.MaximalNegativeShift) ==
                (int)InSituAudiometerManager.OutsideTonePresentationRange.MaximalNegativeShift)
            {
                return false;
            }

            return !_talkToPatientChecked;
        }

        /// <summary>
        /// A level decrease is sent as HandleUpArrow, matching KeyPressed for Key.Up, and is
        /// repeated on the opposite side under the CROS condition.
        /// </summary>
        private void ExecuteDecreaseLevel(object o)
        {
            CurrentInSituAudiometerManager.HandleUpArrow();
            if (CrosTransmitterSide != FittingSide.None)
            {
                OppositeInSituAudiometerManager?.HandleUpArrow();
            }
        }

        /// <summary>
        /// Disabled on TopBorder, StartLevel, TriggerLevel or MaximalNegativeShift. TriggerLevel
        /// and MaximalNegativeShift therefore block both level directions.
        /// </summary>
        private bool CanExecuteDecreaseLevel(object o)
        {
            var currentRangeStatus = CurrentInSituAudiometerManager.GetTonePresentationRangeExtent();
            var currentSidecurveExtent = CurrentInSituAudiometerManager.GetOutsideTonePresentationRange();

            if (((int)currentRangeStatus & (int)InSituAudiometerManager.TonePresentationRangeExtent.TopBorder) ==
                (int)InSituAudiometerManager.TonePresentationRangeExtent.TopBorder ||
                ((int)currentSidecurveExtent & (int)InSituAudiometerManager.OutsideTonePresentationRange.StartLevel) ==
                (int)InSituAudiometerManager.OutsideTonePresentationRange.StartLevel ||
                ((int)currentSidecurveExtent & (int)InSituAudiometerManager.OutsideTonePresentationRange.TriggerLevel) ==
                (int)InSituAudiometerManager.OutsideTonePresentationRange.TriggerLevel ||
                ((int)currentSidecurveExtent & (int)InSituAudiometerManager.OutsideTonePresentationRange.MaximalNegativeShift) ==
                (int)InSituAudiometerManager.OutsideTonePresentationRange.MaximalNegativeShift)
            {
                return false;
            }

            return !_talkToPatientChecked;
        }

        /// <summary>
        /// When both sides can best-fit, a binaural confirmation dialog is shown and its Result is
        /// read after Show returns. On OK, best fit uses the sides ticked in the dialog; any other
        /// result does nothing. When either side cannot best-fit, the current side is used without
        /// asking.
        /// </summary>
        private void ExecuteBestFit(object o)
        {
            var audiogramManager = FittingDataManager.InSituAudiogramManager;
            if (audiogramManager.GetCanBestFit(Side.Right) && audiogramManager.GetCanBestFit(Side.Left))
            {
                var bestFitConfirmationViewModel =  new BinauralConfirmationViewModel(
                                                       UITranslator.GetString(ProFitStringKeys.IsBinauralBestFitQuestion),
                                                       UITranslator.GetString(ProFitStringKeys.Yes),
                                                        UITranslator.GetString(ProFitStringKeys.No),
                                                       true,
                                                       true);

                BinauralConfirmationView.Show(UITranslator.GetString(ProFitStringKeys.Confirmation),
                                              bestFitConfirmationViewModel, "InSituConfirmationBestFit");

                if (bestFitConfirmationViewModel.Result == CustomMessageBoxResult.OK)
                {
                    FittingDataManager.UsePrimaryInSituAudiogramInFittingAndBestFit(bestFitConfirmationViewModel.CheckedSides.SupportedSide);
                }
            }
            else
            {
                FittingDataManager.UsePrimaryInSituAudiogramInFittingAndBestFit(CurrentSide);
            }

        }

        /// <summary>
        /// Follows the current side's BestFitEnabled, which the manager reports through
        /// BestFitEnabledChanged, leading to RefreshControls.
        /// </summary>
        private bool CanExecuteBestFit(object o)
        {
            return CurrentInSituAudiometerManager.BestFitEnabled && !_talkToPatientChecked;
        }

        /// <summary>
        /// Uses the same two-sided test as best fit. After OK in the dialog, each ticked side gets
        /// its own UsePrimaryInSituAudiogramInFitting call, so ticking both makes two calls.
        /// Otherwise a single call goes to the side given by CurrentSide.ForceMonaural(Side.Right).
        /// </summary>
        private void ExecuteUpdateTargets(object o)
        {
            var audiogramManager = FittingDataManager.InSituAudiogramManager;
            if (audiogramManager.GetCanBestFit(Side.Right) && audiogramManager.GetCanBestFit(Side.Left))
            {
                var vm = new BinauralConfirmationViewModel(
                                          UITranslator.GetString(ProFitStringKeys.IsBinauralUseMeasuredThresholds),
                                          UITranslator.GetString(ProFitStringKeys.Yes),
                                          UITranslator.GetString(ProFitStringKeys.No),
                                          true,
                                          true);

                BinauralConfirmationView.Show(UITranslator.GetString(ProFitStringKeys.Confirmation),
                                              vm, "InSituConfirmationUpdateTargets");
                if (vm.Result == CustomMessageBoxResult.OK)
                {
                    if (vm.CheckedSides.Left)
                    {
                        FittingDataManager.UsePrimaryInSituAudiogramInFitting(Side.Left);
                    }

                    if (vm.CheckedSides.Right)
                    {
                        FittingDataManager.UsePrimaryInSituAudiogramInFitting(Side.Right);
                    }
                }

            }
            else
            {
                FittingDataManager.UsePrimaryInSituAudiogramInFitting(CurrentSide.ForceMonaural(Side.Right));
            }
        }

        /// <summary>
        /// Follows the current manager's ChangeTargetsEnabled flag, refreshed through
        /// ChangeTargetsEnabledChanged.
        /// </summary>
        private bool CanExecuteUpdateTargets(object o)
        {
            return CurrentInSituAudiometerManager.ChangeTargetsEnabled && !_talkToPatientChecked;
        }

        /// <summary>
        /// Resets the current side, and also the opposite side when a CROS transmitter side is set.
        /// </summary>
        private void ExecuteReset(object o)
        {
            CurrentInSituAudiometerManager.HandleReset();
            if (CrosTransmitterSide != FittingSide.None)
            {
                OppositeInSituAudiometerManager?.HandleReset();
            }
        }

        private bool CanExecuteReset(object o)
        {
            return !_talkToPatientChecked;
        }

        /// <summary>
        /// Turning this on stops the tone and border synchronously; turning it off leaves the tone
        /// alone. Both managers receive the new state either way, and RefreshControls re-queries
        /// every command, since each one depends on this flag.
        /// </summary>
        public bool TalkToPatientChecked
        {
            get => _talkToPatientChecked;
            set
            {
                SetProperty(ref _talkToPatientChecked, value);
                if (value)
                    AsyncHelper.RunSync(async () => await StopToneAndBorderAsync());
                InSituAudiometerLeftManager?.HandleCounselToggleButton(_talkToPatientChecked);
                InSituAudiometerRightManager?.HandleCounselToggleButton(_talkToPatientChecked);
                RefreshControls();
            }
        }

        /// <summary>
        /// RefreshControls raises change notification for this property, so it follows connection
        /// changes reported by LiveDisconnectedModeChanged.
        /// </summary>
        public bool TalkToPatientEnabled => IsCurrentSideLiveAndConnectedOrRemoteFitting;

        /// <summary>
        /// In remote fitting, only the presence of an instrument matters. Otherwise the instrument
        /// must come from a live source, be able to communicate and not be in live-disconnected
        /// mode. A missing connection-status interface counts as not disconnected. For example, a
        /// live, communicating instrument whose IsInLiveDisconnectedMode is true gives false.
        /// </summary>
        public bool IsCurrentSideLiveAndConnectedOrRemoteFitting
        {
            get
            {
                IFittingInstrument instrument = FittingDataManager.Instruments[CurrentSide.ForceMonaural(Side.Right)];
                ISideConnectionStatusServices csss =
                    instrument?.SideCommServices.GetInterface<ISideConnectionStatusServices>();

                bool isLiveDisconnectedSide = (csss != null) && csss.IsInLiveDisconnectedMode;

                return IsRemoteFitting
                           ? instrument != null
                           : instrument.Source == FittingInstrumentSource.Live
                             && instrument.CanCommunicateWithLiveInstrument
                             && !isLiveDisconnectedSide;
            }
        }

        public bool ShowInfoIcon => true;

        /// <summary>
        /// A start is ignored while a tone plays. The release and minimum flags are reset before
        /// the _userStoppedTone check, so a fresh request always begins unreleased. Border timers
        /// left over from a previous presentation are stopped before the timer for the current
        /// pulse mode starts. A pulsed tone gets the 1100 ms one-shot, where -1 means no repeat,
        /// and owes 5 border toggles.
        /// </summary>
        internal async Task StartPresentToneAsync()
        {
            if (_toneIsPlaying) return;
            _minimumTonesPlayed = false;
            _userStoppingTone = false;
            if (_userStoppedTone)
            {
                _userStoppedTone = false;
                _toneIsPlaying = true;
                await CurrentInSituAudiometerManager.StartPlayingToneAsync();
                CurrentInSituAudiometerManager.DisplayPresentationBorder = true;
                if (_pulseToneChangeBorderTimer.IsEnabled)
                {
                    _pulseToneChangeBorderTimer.Stop();
                    _pulsedToneStopToneTimer?.Dispose();
                }

                if (_nonPulseToneChangeBorderTimer.IsEnabled)
                {
                    _nonPulseToneChangeBorderTimer.Stop();
                }

                if (IsCurrentSidePulsed)
                {
                    _pulsedToneStopToneTimer = new Timer(CheckIfPulseTonesShouldStopAsync, null, 1100, -1);
                    _minimumTicksRemaining = 5;
                    _pulseToneChangeBorderTimer.Start();
                    DataTracking.TrackData.AudiometerPresentationStarted("Pulsed");
                }
                else
                {
                    _nonPulseToneChangeBorderTimer.Start();
                    DataTracking.TrackData.AudiometerPresentationStarted("NonPulsed");
                }
            }
        }


        /// <summary>
        /// Stops the tone first and then hides the border on both sides and stops the pulsed border
        /// timer.
        /// </summary>
        private async Task StopToneAndBorderAsync()
        {
            await StopToneAsync();
            StopBorder();
        }

        /// <summary>
        /// Marks the tone as stopped before awaiting the manager, so a start request during the
        /// await is accepted. _toneIsPlaying is cleared only after the manager's stop completes.
        /// </summary>
        private async Task StopToneAsync()
        {
            _userStoppedTone = true;
            await CurrentInSituAudiometerManager?.StopPlayingToneAsync();
            _toneIsPlaying = false;

        }

        /// <summary>
        /// Hides the border on both managers, since a CROS presentation may show it on both. Only
        /// the pulsed timer is stopped here; the non-pulsed timer stops itself on release or at the
        /// next start.
        /// </summary>
        private void StopBorder()
        {
            if (CurrentInSituAudiometerManager != null) CurrentInSituAudiometerManager.DisplayPresentationBorder = false;
            if (OppositeInSituAudiometerManager != null) OppositeInSituAudiometerManager.DisplayPresentationBorder = false;
            _pulseToneChangeBorderTimer.Stop();
        }


        /// <summary>
        /// Callback of the 1100 ms one-shot. It marks the minimum as reached and disposes its
        /// Timer. If a release was already requested, it stops the tone at once; otherwise
        /// PulseTimer_Tick stops it after a later release.
        /// </summary>
        private async void CheckIfPulseTonesShouldStopAsync(object stateInfo)
        {
            _minimumTonesPlayed = true;
            _pulsedToneStopToneTimer?.Dispose();
            if (_userStoppingTone)
            {
                await StopToneAsync();
            }
        }

        /// <summary>
        /// Toggles the presentation border for a pulsed tone until the minimal number of ticks has played out.
        /// Once the user has stopped the tone, stops the tone and the border.
        /// </summary>
        private async void PulseTimer_Tick(object sender, EventArgs e)
        {
            // Example: the user releases at 300 ms. The one-shot fires at 1100 ms and stops the
            // tone itself, so _toneIsPlaying is false and this stays false.
            bool toneShouldStop = _minimumTonesPlayed && _userStoppingTone && _toneIsPlaying;
            // Continuing the example: ticks at 200 to 1000 ms use up the 5 toggles, and the tone
            // was stopped at 1100 ms. The tick at 1200 ms therefore stops the border.
            bool borderShouldStop = _minimumTicksRemaining == 0 && _userStoppedTone;

            if (toneShouldStop)
            {
                await StopToneAsync();
            }

            if (borderShouldStop)
            {
                StopBorder();
            }

            // The border toggles only on ticks where neither stop applies. A tick that stops the
            // tone leaves the border in its current state.
            if (!borderShouldStop && !toneShouldStop)
            {
                if(_minimumTicksRemaining > 0)
                {
                    _minimumTicksRemaining--;
                }
                CurrentInSituAudiometerManager.DisplayPresentationBorder = !CurrentInSituAudiometerManager.DisplayPresentationBorder;
            }
        }

        /// <summary>
        /// If stop playing has been set, stop the tone and hide the border
        /// </summary>
        private async void NonPulseTimer_Tick(object sender, EventArgs e)
        {
            // A release is acted on only at the next 500 ms tick. A tap released at 100 ms still
            // plays until the first tick at 500 ms.
            if (_userStoppingTone)
            {
                _userStoppedTone = true;
                _nonPulseToneChangeBorderTimer.Stop();
                await CurrentInSituAudiometerManager.StopPlayingToneAsync();
                CurrentInSituAudiometerManager.DisplayPresentationBorder = false;
            }
        }

        /// <summary>
        /// Only records the release request. The pulsed or non-pulsed timer performs the stop,
        /// which keeps the minimum tone and border durations.
        /// </summary>
        internal void StopPresentTone()
        {
            _userStoppingTone = true;
        }

        /// <summary>
        /// Requires talk-to-patient off, the current manager's permission and a usable connection.
        /// RefreshControls raises its change notification.
        /// </summary>
        public bool CanPresentTone =>
            !_talkToPatientChecked && CurrentInSituAudiometerManager.AllowedToPresentTone() &&
            IsCurrentSideLiveAndConnectedOrRemoteFitting;

        /// <summary>
        /// In Threshold view, the primary curve is BCL if any instrument's fitting formula uses
        /// bone conduction only, where a null formula counts as false; otherwise it is ATL. Any
        /// other view type selects the UCL curve. Both managers receive the same mode.
        /// </summary>
        public AudiometerViewType ViewType
        {
            get => _viewType;
            set
            {
                SetProperty(ref _viewType, value);
                InSituAudiometerManager.PrimaryInSituCurveMode primaryInSituCurveMode = Instruments.Any(i =>
                                                                                    i.ModelAndTargetParameters.
                                                                                      FittingFormula?.
                                                                                      UsesBoneConductionOnly ??
                                                                                    false)
                                                                    ? InSituAudiometerManager.PrimaryInSituCurveMode.BCLCurve
                                                                    : InSituAudiometerManager.PrimaryInSituCurveMode.ATLCurve;

                InSituAudiometerLeftManager?.HandleChangedInSituCurveMode(value == AudiometerViewType.Threshold
                                                                              ? primaryInSituCurveMode
                                                                              : InSituAudiometerManager.PrimaryInSituCurveMode.UCLCurve);
                InSituAudiometerRightManager?.HandleChangedInSituCurveMode(value == AudiometerViewType.Threshold
                                                                               ? primaryInSituCurveMode
                                                                               : InSituAudiometerManager.PrimaryInSituCurveMode.UCLCurve);
            }
        }

        /// <summary>
        /// The getter reads the current side, while the setter writes both managers. This keeps the
        /// two sides equal, so switching sides does not change the displayed value.
        /// </summary>
        public bool DisplaySpeechSpectrum
        {
            get => CurrentInSituAudiometerManager.DisplaySpeechSpectrum;
            set
            {
                if (InSituAudiometerLeftManager != null)
                {
                    InSituAudiometerLeftManager.DisplaySpeechSpectrum = value;
                }

                if (InSituAudiometerRightManager != null)
                {
                    InSituAudiometerRightManager.DisplaySpeechSpectrum = value;
                }

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Item2 of the highlighted symbol position is formatted in the current culture and
        /// followed by the translated level unit.
        /// </summary>
        public string LevelText =>
                CurrentInSituAudiometerManager.GetHighLightSymbolPosition().Item2.ToString
                    (System.Globalization.CultureInfo.CurrentCulture) +
                UITranslator.GetString(ProFitStringKeys.AudioMeterLevelMeasure);

        /// <summary>
        /// Uses Item1 of the highlighted position. For example, 1500 becomes "1.5" (or "1,5" in
        /// cultures using a comma) followed by the kHz text, 1000 becomes "1" with kHz, and 500
        /// stays "500" with the Hz text.
        /// </summary>
        public string FrequencyText
        {
            get
            {
                int currentFrequency = CurrentInSituAudiometerManager.GetHighLightSymbolPosition().Item1;
                if (currentFrequency >= 1000)
                {
                    return (currentFrequency / 1000D).ToString(System.Globalization.CultureInfo.CurrentCulture)
                           + UITranslator.GetString(ProFitStringKeys.AudioMeterKhzText);
                }
                return currentFrequency.ToString(System.Globalization.CultureInfo.CurrentCulture)
                       + UITranslator.GetString(ProFitStringKeys.AudioMeterHzText);
            }
        }

        /// <summary>
        /// Any CurrentSide other than Left maps to the right flag. The setter also tells the
        /// current manager to change its pulse mode.
        /// </summary>
        public bool IsCurrentSidePulsed
        {
            get => CurrentSide == FittingSide.Left ? _isLeftPulsed : _isRightPulsed;
            set
            {
                if (CurrentSide == FittingSide.Left)
                {
                    SetProperty(ref  _isLeftPulsed, value);
                }
                else
                {
                    SetProperty(ref _isRightPulsed, value);
                }

                CurrentInSituAudiometerManager.HandleChangedPulseMode(value);
            }
        }
        public bool IsPulsedSupported => CurrentInSituAudiometerManager.IsPulsedToneGenerationSupported();
        public bool IsLiveFitting => CurrentInSituAudiometerManager.IsSideLiveOrSynchronousCloudFitting(CurrentInSituAudiometerManager.Side);

        /// <summary>
        /// Returns null for any side other than Left or Right. Callers that dereference it without
        /// a check need the current side to be Left or Right.
        /// </summary>
        private InSituAudiometerManager CurrentInSituAudiometerManager
        {
            get
            {
                switch (_currentSideProvider.CurrentSide)
                {
                    case FittingSide.Right:
                        return InSituAudiometerRightManager;
                    case FittingSide.Left:
                        return InSituAudiometerLeftManager;
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// Returns the other side's manager, or null when the current side is neither Left nor
        /// Right. Callers check it for null before use.
        /// </summary>
        private InSituAudiometerManager OppositeInSituAudiometerManager
        {
            get
            {
                if (_currentSideProvider.CurrentSide == FittingSide.Left)
                {
                    return InSituAudiometerRightManager;
                }
                if (_currentSideProvider.CurrentSide == FittingSide.Right)
                {
                    return InSituAudiometerLeftManager;
                }

                return null;
            }
        }

        public InSituAudiometerManager InSituAudiometerLeftManager { get; }
        public InSituAudiometerManager InSituAudiometerRightManager { get; }

        #region Event Handlers

        private void InSituAudiometerManager_RefreshAudiogram(object sender, EventArgs e)
        {
            RefreshControls();
        }

        /// <summary>
        /// The manager reports the end of a tone, so the next start request is accepted. The border
        /// and timers are left to their own logic.
        /// </summary>
        private void AudiometerViewModel_ToneFinished(object sender, SingleTonePresentationEventArgs e)
        {
            _toneIsPlaying = false;
        }

        private void FittingInstrument_LiveDisconnectedModeChanged(object sender, LiveDisconnectedModeChangedEventArgs e)
        {
            if (_toneIsPlaying)
            {
                // The release is requested and the tone and border are stopped at once, so the
                // next start request is accepted.
                StopPresentTone();
                AsyncHelper.RunSync(async () => await StopToneAndBorderAsync());
            }
            // Refreshes in both cases, since the connection state feeds TalkToPatientEnabled and
            // CanPresentTone.
            RefreshControls();
        }

        private void InSituAudiometerManager_SomethingChanged(object sender, EventArgs e)
        {
            RefreshControls();
        }

        private void InSituAudiometerManager_EvaluateRangeAndCurveExtentReached(object sender, InSituAudiometerManager.EvaluateRangeAndCurveExtentReachedEventArgs e)
        {
            RefreshControls();
        }

        /// <summary>
        /// async void: the tone is stopped on the old side before the controls are refreshed.
        /// CurrentInSituAudiometerManager already returns the new side's manager, so the previous
        /// side is stopped through OppositeInSituAudiometerManager.
        /// </summary>
        private async void CurrentSideProvider_CurrentSideChanged(object sender, EventArgs e)
        {
            await StopToneAndBorderAsync();
            if (OppositeInSituAudiometerManager != null) await OppositeInSituAudiometerManager.StopPlayingToneAsync();
            RefreshControls();
        }

        /// <summary>
        /// A tone presented from the manager starts a presentation, and a release is scheduled 0.5
        /// s later on the current dispatcher. It therefore behaves like a short press, and the
        /// timers finish it.
        /// </summary>
        private async void InSituAudiometerManager_TonePresented(object sender, EventArgs e)
        {
            await StartPresentToneAsync();
            Extensions.DelayInvoke(Dispatcher.CurrentDispatcher, TimeSpan.FromSeconds(0.5), StopPresentTone, DispatcherPriority.Normal);
        }

        /// <summary>
        /// Keys are ignored while talking to the patient. Each handled key sets Handled so it is
        /// not routed further, and any key not listed passes through untouched.
        /// </summary>
        private void KeyPressed(object sender, KeyEventArgs e)
        {
            if (TalkToPatientChecked)
            {
                return;
            }

            switch (e.Key)
            {
                case Key.Down:
                    e.Handled = true;
                    CurrentInSituAudiometerManager.HandleDownArrow();
                    break;

                case Key.Up:
                    e.Handled = true;
                    CurrentInSituAudiometerManager.HandleUpArrow();
                    break;

                case Key.Right:
                    e.Handled = true;
                    CurrentInSituAudiometerManager.HandleRightArrow();
                    break;

                case Key.Left:
                    e.Handled = true;
                    CurrentInSituAudiometerManager.HandleLeftArrow();
                    break;

                // Deletes the point at the highlighted frequency on the primary curve, then
                // refreshes so the commands and text reflect the change.
                case Key.Delete:
                    e.Handled = true;
                    CurrentInSituAudiometerManager.DeletePointOnPrimaryInSituCurve(CurrentInSituAudiometerManager.GetHighLightSymbolPosition().Item1);

                    RefreshControls();
                    break;
            }
        }

        #endregion // Event Handlers

        /// <summary>
        /// The commands are exposed as ICommand, so each is cast back to DelegateCommand to raise
        /// CanExecuteChanged. The properties that follow are computed from manager state rather
        /// than stored, so they are re-announced here after every relevant event.
        /// </summary>
        private void RefreshControls()
        {
            ((DelegateCommand)DecreaseFrequencyCommand).FireCanExecuteChanged();
            ((DelegateCommand)IncreaseFrequencyCommand).FireCanExecuteChanged();

            ((DelegateCommand)DecreaseLevelCommand).FireCanExecuteChanged();
            ((DelegateCommand)IncreaseLevelCommand).FireCanExecuteChanged();

            ((DelegateCommand)BestFitCommand).FireCanExecuteChanged();
            ((DelegateCommand)UpdateTargetsCommand).FireCanExecuteChanged();

            ((DelegateCommand)ResetCommand).FireCanExecuteChanged();

            OnPropertyChanged(nameof(IsCurrentSidePulsed));
            OnPropertyChanged(nameof(CanPresentTone));
            OnPropertyChanged(nameof(TalkToPatientEnabled));
            OnPropertyChanged(nameof(TalkToPatientChecked));
            OnPropertyChanged(nameof(LevelText));
            OnPropertyChanged(nameof(FrequencyText));
            OnPropertyChanged(nameof(IsCurrentSideLiveAndConnectedOrRemoteFitting));
        }

        #endregion // Methods
    }
}
