using System;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.EventTransactions;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Application.MVC;
using ProFit.DataTracking;
using ProFit.Framework.Components;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.HearingAidTest
{
    /// <summary>
    ///     ViewModel for the Hearing Aid Test View.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class HearingAidTestViewModel : AdjustmentFittingViewModel, IDisposable
    {
        private IDisposable _undoTransactionIgnoreScope;
        private readonly SessionControllerBase _sessionController;

        #region Constructors

        /// <summary>
        /// Setup the undo/redo commands and Hearing Aid Test Mode
        /// </summary>
        [ImportingConstructor]
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "ReferenceTestGainViewModel will be disposed when HearingAidTestViewModel is.")]
        public HearingAidTestViewModel(IFittingViewModelContext context, IWinningTranslatedSynonymProvider wtsp, ICurrentMemoryIndexProvider currentMemoryIndexProvider)
            : base(context)
        {
            CurrentMemoryIndexProvider = currentMemoryIndexProvider;
            _sessionController = AppController.Instance.SessionController;
            // Both sides start in Default. SupportedSide limits which ears this screen can ever
            // change.
            Mode = new BinauralHearingAidTestMode(HearingAidTestMode.Default, this.SupportedSide);

            ReferenceTestGainViewModel = new ReferenceTestGainViewModel(context, currentMemoryIndexProvider);

            EnvironmentManagerViewModel = new EnvironmentManagerViewModel(context, wtsp, currentMemoryIndexProvider);

            // The task runner is handed over so that test-mode entry and exit run on the same
            // queue as other device traffic.
            TestModeViewModel = new TestModeViewModel(context, currentMemoryIndexProvider, this.FittingDataManager.CommServices.CommunicationsManager.TaskRunner);

            // Clears every test mode on the current side. The three setters each run SetGain, and
            // that refreshes the bound state.
            ReturnToUserSettingsCommand = new DelegateCommand(
                _ =>
                {
                    TestModeViewModel.ReturnToUserSettings(this.CurrentSide);
                    this.IsFullOnGain = false;
                    this.IsUserGain = false;
                    this.IsReferenceTestGain = false;
                },
                _ => (this.IsFullOnGain || this.IsUserGain || this.IsReferenceTestGain));

            // Enabled only when no device on the current side is already in live-disconnected
            // mode.
            OfflineCommand = new DelegateCommand(
                async _ => await SetToOfflineModeAsync(this.CurrentSide).ConfigureAwait(false),
                IsOfflineModeEnabled);
        }

        #endregion

        /// <summary>
        /// In a binaural fitting where user gain is active on one side and another test mode on the other,
        /// switch the current side to the side that is in user gain.
        /// </summary>
        private void CurrentMemoryIndexProvider_CurrentMemoryIndexChanged(object sender, EventArgs e)
        {
            // This only applies in a binaural view where user gain is on one ear and full-on or
            // reference test gain is on the other.
            if ((CurrentSide == FittingSide.Binaural) && IsUserGain && (IsFullOnGain || IsReferenceTestGain))
            {
                // If the left ear holds the non-user-gain mode, user gain must be on the right, so
                // the view switches to the right. Otherwise it switches to the left.
                var temp = (this.Mode.GetMode(FittingSide.Left) == HearingAidTestMode.FullOnGain
                            || this.Mode.GetMode(FittingSide.Left) == HearingAidTestMode.ReferenceTestGain)
                                ? FittingSide.Right
                                : FittingSide.Left;
                CurrentSide = temp;
            }
        }

        /// <summary>
        ///     Whenever connection status of an instrument changes, refresh the mode states.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void FittingInstrument_ConnectionStatusChanged(object sender, Framework.Communications.Interfaces.InstrumentConnectionStatusEventArgs args)
        {
            // A connect or disconnect can change which sides report a mode and whether offline
            // mode is possible, so every bound flag is raised again.
            RefreshModeStates();
        }


        #region Public interface

        /// <summary>
        ///     The view model for the reference test gain integrated control.
        /// </summary>
        public ReferenceTestGainViewModel ReferenceTestGainViewModel { get; }

        /// <summary>
        ///     The view model for the Environment Manager integrated control.
        /// </summary>
        public EnvironmentManagerViewModel EnvironmentManagerViewModel { get; }

        /// <summary>
        /// The view model for the Test Mode Integrated control.
        /// </summary>
        public TestModeViewModel TestModeViewModel { get; }

        /// <summary>
        /// Abstraction for getting access to current memory index and the event for memory change
        /// </summary>
        public ICurrentMemoryIndexProvider CurrentMemoryIndexProvider { get; }

        public void Dispose()
        {
            // The two other child view models are not disposed here.
            ReferenceTestGainViewModel?.Dispose();
        }

        /// <summary>
        /// Gets the command called by the Return to User Settings button.
        /// </summary>
        public ICommand ReturnToUserSettingsCommand { get; }

        /// <summary>
        /// Gets the command called by the Offline Button.
        /// </summary>
        public ICommand OfflineCommand { get; }

        /// <summary>
        /// This is evaluated on every read, and RefreshModeStates raises it so the binding queries
        /// it again.
        /// </summary>
        public bool OfflineModeVisible => ShowOfflineModeButton();

        /// <summary>
        ///     True when both sides are showing different test modes
        /// </summary>
        public bool IsMixedView => (Mode.GetMode(CurrentSide) == HearingAidTestMode.Mixed);

        /// <summary>
        /// True when the <see cref="HearingAidTestMode.FullOnGain"/> test mode is checked for the currently active sides, otherwise false.
        /// </summary>
        public bool IsFullOnGain
        {
            // For Both, this is true if either ear is in full-on gain, not only if both are.
            get { return Mode.ContainsMode(HearingAidTestMode.FullOnGain, this.CurrentSide); }
            // The setter talks to the devices on every assignment, even when the value is
            // unchanged. It also resets the reference test gain preset.
            set { SetFullOnGain(value, this.CurrentSide); }
        }

        /// <summary>
        /// True when the <see cref="HearingAidTestMode.UserGain"/> test mode is checked for the currently active sides, otherwise false.
        /// </summary>
        public bool IsUserGain
        {
            get { return Mode.ContainsMode(HearingAidTestMode.UserGain, this.CurrentSide); }
            set { SetUserGain(value, this.CurrentSide); }
        }

        /// <summary>
        /// True when the <see cref="HearingAidTestMode.UserGain"/> test mode is checked for left side, otherwise false.
        /// </summary>
        public bool IsUserGainLeft => Mode.GetMode(FittingSide.Left) == HearingAidTestMode.UserGain;

        /// <summary>
        /// True when the <see cref="HearingAidTestMode.UserGain"/> test mode is checked for right side, otherwise false.
        /// </summary>
        public bool IsUserGainRight => Mode.GetMode(FittingSide.Right) == HearingAidTestMode.UserGain;

        /// <summary>
        /// True when the <see cref="HearingAidTestMode.ReferenceTestGain"/> test mode is checked for the currently active sides, otherwise false.
        /// </summary>
        public bool IsReferenceTestGain
        {
            get { return Mode.ContainsMode(HearingAidTestMode.ReferenceTestGain, this.CurrentSide); }
            set { SetReferenceTestGain(value, this.CurrentSide); }
        }

        /// <summary>
        ///     This ViewModel's custom HearingAidTestMode class for handling whether or not it is in a given test mode. 
        ///     This allows for monaural testing using the shared view, but allows for the testing buttons to act appropriately and 
        ///     know when it is in a given test mode.
        /// </summary>
        public BinauralHearingAidTestMode Mode { get; private set; }

        #region Midnight Only Stuff.


        /// <summary>
        /// Used to set the overriden state of the memory buttons here.
        /// </summary>
        /// <param name="function"></param>
        public void SetMemoryStateOverride(Action<FittingSide, bool, bool> function)
        {
            TestModeViewModel.SetOverrideEnabledStateOfAllMemoryButtons = function;
        }

        /// <summary>
        /// Used to set the action that is queued after entering a test mode.
        /// </summary>
        /// <param name="function"></param>
        public void SetPerformAutoCenterAllSides(Action function)
        {
            // Only one action is kept. A later call replaces the earlier one, and null turns it
            // off.
            _performAutoCenterAllSides = function;
        }

        #endregion


        #endregion

        #region Private stuff

        private Action _performAutoCenterAllSides;

        #region Mode handling

        /// <summary>
        ///     Load environment settings and test levels into programmers.
        /// </summary>
        private void EnterTestMode(PRINOZO.Fitting.Services.AnsiTest.TestMode mode)
        {
            // The tinnitus pause is started without awaiting the task, so the test mode may be
            // entered before the pause completes.
            TrackData.HearingAidTestClicked(mode.ToString());

            foreach (var instrument in this.Instruments.ViewFrom(this.CurrentSide))
            {
                if (instrument.TinnitusManager?.TinnitusPlayPauseManager != null)
                {
                    instrument.TinnitusManager.TinnitusPlayPauseManager.StartGlobalTinnitusPauseAsync(true);
                }
            }

            // Both ears' changes are grouped into one binaural event transaction, so listeners see
            // a single global change.
            var eventTransactionContext = new EventTransactionContext(TransactionType.UserDefined);
            using (FittingDataManager.CreateBinauralEventTransaction(eventTransactionContext))
            {
                ReferenceTestGainViewModel.SetReferenceTestGains(TestModeViewModel.EnterTestMode(
                    this.CurrentSide, mode));
            }

            if (_performAutoCenterAllSides != null)
            {
                // We do this because if the activeCenteringDoneEvent gets fired we want the fitting view to switch after the global data change is handled. Otherwise, we just return the test mode to user settings.
                System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(_performAutoCenterAllSides, System.Windows.Threading.DispatcherPriority.Background);
            }
        }

        /// <summary>
        ///     Restore environment settings and test levels from programmers.
        /// </summary>
        private void ExitTestMode(PRINOZO.Fitting.Services.AnsiTest.TestMode mode)
        {
            // The final true argument is passed on every exit. Its meaning lies in
            // TestModeViewModel.
            TestModeViewModel.ExitTestMode(this.CurrentSide, mode, true);
        }

        private void RefreshModeStates()
        {
            // These names must match the property names exactly. A renamed property stops updating
            // its binding without any error.
            RaisePropertyChanged("Mode");
            RaisePropertyChanged("IsFullOnGain");
            RaisePropertyChanged("IsUserGain");
            RaisePropertyChanged("IsUserGainLeft");
            RaisePropertyChanged("IsUserGainRight");
            RaisePropertyChanged("IsReferenceTestGain");
            RaisePropertyChanged("IsMixedView");
            RaisePropertyChanged("OfflineModeVisible");
            (ReturnToUserSettingsCommand as DelegateCommand).FireCanExecuteChanged();
            (OfflineCommand as DelegateCommand).FireCanExecuteChanged();

            // The environment manager is notified last, after the bindings and command states are
            // up to date.
            EnvironmentManagerViewModel.OnTestModeChanged();
        }

        private void SetFullOnGain(bool value, FittingSide side)
        {
            SetGain(value, side, HearingAidTestMode.FullOnGain);
        }

        private void SetUserGain(bool value, FittingSide side)
        {
            SetGain(value, side, HearingAidTestMode.UserGain);
        }

        private void SetReferenceTestGain(bool value, FittingSide side)
        {
            // RefreshRTG runs only after the mode is recorded and the device has entered reference
            // test gain.
            Action postSetAction = ReferenceTestGainViewModel.RefreshRTG;
            // The compression map goes back to one-to-one before leaving reference test gain,
            // while the device is still in that mode.
            Action preUnsetAction = () => { ReferenceTestGainViewModel.SetCompressionMap(ReferenceGainCompression.OneToOne); };

            SetGain(value, side, HearingAidTestMode.ReferenceTestGain, postSetAction, preUnsetAction);
        }

        private void SetGain(bool value, FittingSide side, HearingAidTestMode hearingAidTestMode, Action postSetAction = null, Action preUnset = null)
        {
            using (Zenrovio.Shared.Controls.WPF.ApplicationCursorManager.SetDisposableCursor(Zenrovio.Shared.Controls.WPF.CursorType.Busy))
            {
                // The preset is reset for every mode change, including changes unrelated to
                // reference test gain.
                ReferenceTestGainViewModel.ResetPreset();

                if (value)
                {
                    // The mode is recorded before entering so that anything reading Mode during
                    // entry already sees the new state.
                    Mode.SetMode(side, hearingAidTestMode);
                    EnterTestMode(hearingAidTestMode.ToTestMode());

                    if (postSetAction != null)
                    {
                        postSetAction();
                    }
                }
                else
                {
                    if (preUnset != null)
                    {
                        preUnset();
                    }

                    // Only sides currently holding this mode are reset to Default. Another mode on
                    // the other ear is kept.
                    Mode.RemoveMode(side, hearingAidTestMode);
                    // ToTestMode throws for Default, Mixed or Unknown. Only the three concrete
                    // modes may reach this point.
                    ExitTestMode(hearingAidTestMode.ToTestMode());
                }

                RefreshModeStates();
            }
        }

        #endregion


        protected override void SetActive()
        {
            ReferenceTestGainViewModel.IsActive = true;
            TestModeViewModel.IsActive = true;
            EnvironmentManagerViewModel.IsActive = true;

            RightFI.InstrumentConnectionStatusChanged += FittingInstrument_ConnectionStatusChanged;
            LeftFI.InstrumentConnectionStatusChanged += FittingInstrument_ConnectionStatusChanged;

            // While the screen is active, device changes from test modes stay out of undo history.
            // The scope is released in SetInactive.
            _undoTransactionIgnoreScope = GlobalFittingData.Instance.UndoMgr.AcquireIgnoreTransactionsScope();
            CurrentMemoryIndexProvider.CurrentMemoryIndexChanged += CurrentMemoryIndexProvider_CurrentMemoryIndexChanged;

            _sessionController.PreSaveOrExitSession += SessionController_PreSaveOrExitSession;
            base.SetActive();
        }

        protected override void SetInactive()
        {
            // This covers the case where reference test gain may still be active.
            // SetReferenceTestGain below would set the same map again through its pre-unset
            // action.
            if (IsReferenceTestGain)
            {
                ReferenceTestGainViewModel.SetCompressionMap(ReferenceGainCompression.OneToOne);
            }

            ReferenceTestGainViewModel.IsActive = false;
            TestModeViewModel.IsActive = false;
            EnvironmentManagerViewModel.IsActive = false;

            // The scope is null if SetInactive runs without a matching SetActive or runs twice.
            if (_undoTransactionIgnoreScope != null)
            {
                _undoTransactionIgnoreScope.Dispose();
            }
            _undoTransactionIgnoreScope = null;
            CurrentMemoryIndexProvider.CurrentMemoryIndexChanged -= CurrentMemoryIndexProvider_CurrentMemoryIndexChanged;
            _sessionController.PreSaveOrExitSession -= SessionController_PreSaveOrExitSession;

            RightFI.InstrumentConnectionStatusChanged -= FittingInstrument_ConnectionStatusChanged;
            LeftFI.InstrumentConnectionStatusChanged -= FittingInstrument_ConnectionStatusChanged;

            // This runs after the handlers are detached, so the exits do not react to memory or
            // connection events. It covers every supported side, not just the current one.
            SetReferenceTestGain(false, this.SupportedSide);
            SetUserGain(false, this.SupportedSide);
            SetFullOnGain(false, this.SupportedSide);

            base.SetInactive();
        }

        protected override void OnSideChanged(EventArgs e)
        {
            base.OnSideChanged(e);
            // The view shows a different side now, so every per-side flag has to be read again.
            RefreshModeStates();
        }

        #region Offline

        private bool IsOfflineModeEnabled(object o)
        {
            // Any missing link in the chain disables the command instead of throwing.
            var deviceModels = this.FittingDataManager?.CommServices?.CommunicationsManager?.ProgrammerModel?.DeviceModels.ViewFrom(this.CurrentSide);
            if (deviceModels == null)
            {
                return false;
            }

            return !deviceModels.Any(d => d.IsInLiveDisconnectedMode);
        }

        private bool MonauralOfflineModeAvailable(PRINOZO.Common.ComponentFramework.Data.Side monauralFittingSide)
        {
            var deviceModel = FittingDataManager.CommServices.CommunicationsManager?.GetDeviceModel(monauralFittingSide);

            if (deviceModel != null && deviceModel.IsCurrentlyConnectedInstrumentInFitting)
            {
                var connectivity = deviceModel.MarketedHearingAidConfiguration.ConnectivityCapabilities;
                // Offline mode needs one of the three NFC programming capabilities and also device
                // support for the exit-test-mode feature.
                var offlineSupported = connectivity.HasFlag(PRINOZO.TeldeLia.Definition.ProductStructures.ConnectivityCapabilities.NfcAmpProgramming)
                                       || connectivity.HasFlag(PRINOZO.TeldeLia.Definition.ProductStructures.ConnectivityCapabilities.NfcLcProgramming)
                                       || connectivity.HasFlag(PRINOZO.TeldeLia.Definition.ProductStructures.ConnectivityCapabilities.NfcMagProgramming);

                return offlineSupported
                       && Framework.Communications.TasksAndTaskRunner.Tasks.TaskExecDeviceUIFeatureCommand.IsSupported(deviceModel, PRINOZO.FCP.Protocols.Piccolo.Generated.FeatureIds.EXIT_TEST_MODE);
            }

            return false;
        }

        public bool ShowOfflineModeButton()
        {
            // The instrument argument is ignored. Availability is decided per side, and Either is
            // true when a side qualifies.
            var convert = new Framework.Components.SideConverter<ProFit.Application.FittingLogicCore.IFittingInstrument, bool>((inst, side) => this.MonauralOfflineModeAvailable(side));
            return this.Instruments.Either(convert);
        }

        public async Task SetToOfflineModeAsync(FittingSide fittingSide)
        {
            var commManager = FittingDataManager.CommServices.CommunicationsManager;

            // The sides are handled one at a time and each task is awaited, so the second ear is
            // sent only after the first finishes.
            foreach (var dormerex2Side in Framework.Utils.NGConvertUtils.GetDormerex2SingleSideIterator(fittingSide))
            {
                var task = new Framework.Communications.TasksAndTaskRunner.Tasks.TaskExecDeviceUIFeatureCommand(
                    dormerex2Side,
                    PRINOZO.FCP.Protocols.Piccolo.Generated.FeatureIds.EXIT_TEST_MODE,
                    PRINOZO.FCP.Protocols.Piccolo.Generated.UiExecFeatureV2Flags.PermanentLive,
                    0);

                // Because of ConfigureAwait(false), the rest of this method may not run on the UI
                // thread.
                await commManager.TaskRunner.ExecuteTaskAsync(task).ConfigureAwait(false);
            }

            // The devices are marked as live-disconnected only after every exit command has run.
            // If any command throws, this line is skipped.
            commManager.ForceLiveDisconnectedMode(fittingSide, true);
        }

        private void SessionController_PreSaveOrExitSession(object sender, bool sessionClosing)
        {
            // Apparently, a test mode and "prepare to save" only treat both sides,
            // so don't bother applying single side settings here.
            TestModeViewModel.GiveReturnToUserSettingsMessage();
            // The reset uses SupportedSide rather than CurrentSide, so both ears are restored even
            // in a monaural view.
            TestModeViewModel.ReturnToUserSettings(this.SupportedSide);
            this.IsFullOnGain = false;
            this.IsUserGain = false;
            this.IsReferenceTestGain = false;
        }

        #endregion

        #endregion
    }
}
