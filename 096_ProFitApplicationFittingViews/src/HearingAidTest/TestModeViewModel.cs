/*
 * Manages hearing aid test modes per side, such as the ANSI bias tone and the 212 and 412 Fog
 * modes, for the instruments of a binaural fitting view. On activation, SaveInstrumentStates
 * captures a pre-test snapshot for each supported side and the current mute flags are recorded.
 * EnterTestMode first exits other test modes on the current sides. It then enters the mode through
 * each instrument's IAnsiTestService, unmutes muted instruments and registers the side in
 * SideTestModeManager. ExitTestMode restores the captured snapshot and re-mutes.
 * SaveInstrumentStates must run before any exit, because ExitTestMode reads the snapshot stored
 * for that side.
 */
using PRINOZO.VirtualFitting.Features.Indicators;
using System.Globalization;
using PRINOZO.App.HearingAid;
using PRINOZO.Fitting.HearingAid;
using PRINOZO.Fitting.Services.AnsiTest;
using Zenrovio.Shared.Controls.WPF;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.EventTransactions;
using ProFit.Controls.CustomMessageCore;
using ProFit.Framework.Communications.TasksAndTaskRunner;
using ProFit.Framework.Communications.TasksAndTaskRunner.Tasks;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;

namespace ProFit.Application.FittingViews.HearingAidTest
{
    public class TestModeViewModel : BinauralFittingViewModel
    {
        /// <summary>
        /// Mute flags read at activation and written back in SetInactive, so the unmuting done by
        /// EnterTestMode does not outlive the view.
        /// </summary>
        private bool _rightSideMuteActive;
        private bool _leftSideMuteActive;
        private readonly ICommunicationsTaskRunner _taskRunner;
        public ICurrentMemoryIndexProvider CurrentMemoryIndexProvider { get; }
        /// <summary>
        /// Sides that were muted when a test mode was entered; ExitTestMode mutes them again and
        /// removes them from this set.
        /// </summary>
        private readonly SideHelper _mutedOnEnterTestModeSideHelper = new();
        /// <summary>
        /// Sides that have already been shown the Fog warning; this class only adds to the set, so
        /// each side is warned at most once per view model instance.
        /// </summary>
        private readonly SideHelper _fogMessageAlreadyBeenDisplayedSide = new();
        /// <summary>
        /// Per-side snapshots from SaveInstrumentStates, used by ExitTestMode to restore the
        /// instrument and wiped by RestoreAndClearInstrumentStates.
        /// </summary>
        private readonly Pair<HearingAidTestInitialState> _initialSideSerialization = [];
        /// <summary>
        /// Set by SaveInstrumentStates and reset by RestoreAndClearInstrumentStates; SetInactive
        /// restores only while it is true.
        /// </summary>
        private bool _instrumentStatesSerialized;
        public SideTestModeManager SideTestModeManager { get; } = new();

        public TestModeViewModel(IFittingViewModelContext context, ICurrentMemoryIndexProvider currentMemoryIndexProvider, ICommunicationsTaskRunner taskRunner) : base(context)
        {
            CurrentMemoryIndexProvider = currentMemoryIndexProvider;
            _taskRunner = taskRunner;
        }

        /// <summary>
        /// Snapshots are captured for the supported sides before the mute flags are read and before
        /// base activation runs.
        /// </summary>
        protected override void SetActive()
        {
            SaveInstrumentStates(SupportedSide);

            _rightSideMuteActive = RightFI.MuteSideManager.MuteActive;
            _leftSideMuteActive = LeftFI.MuteSideManager.MuteActive;

            base.SetActive();
        }
        /// <summary>
        /// The message must come before RestoreAndClearInstrumentStates, because it reads
        /// SideTestModeManager and the restore removes every side from it, which would leave
        /// nothing to report.
        /// </summary>
        protected override void SetInactive()
        {
            RightFI.MuteSideManager.SetMuteState(_rightSideMuteActive, false);
            LeftFI.MuteSideManager.SetMuteState(_leftSideMuteActive, false);

            GiveReturnToUserSettingsMessage();
            if (_instrumentStatesSerialized)
            {
                RestoreAndClearInstrumentStates(SupportedSide);
            }

            base.SetInactive();
        }

        /// <summary>
        /// Assigned from outside; UpdateForTestModeChange calls it with the side, the enabled flag
        /// and that flag's inverse.
        /// </summary>
        public Action<FittingSide, bool, bool>? SetOverrideEnabledStateOfAllMemoryButtons { get; set; }

        /// <summary>
        /// Returns the level each entered side reports from its ANSI service; a side that is
        /// skipped or fails keeps the default value. When targetSides equals the sides already in
        /// this mode, nothing happens.
        /// </summary>
        public Pair<double> EnterTestMode(FittingSide targetSides, TestMode testMode)
        {
            Pair<double> testLevels = new();
            var currentTestModeSide = SideTestModeManager.GetTestModeSide(testMode);
            if (targetSides == currentTestModeSide) return testLevels;

            // Only the two Fog modes show a warning. Any other non-bias mode still marks the side,
            // so a later Fog entry on that side shows no warning. Example: entering Ansi294_212Fog
            // on Right warns once; entering Ansi294_412Fog on Right afterwards shows nothing.
            if (testMode != TestMode.Ansi294BiasTone)
            {
                if (!_fogMessageAlreadyBeenDisplayedSide.IsSideIncluded(targetSides))
                {
                    if (testMode == TestMode.Ansi294_212Fog)
                    {
                        DisplayFOGMessage(ProFitStringEnums.ProFitStringKeys.MediView_WarningFOGText);
                    }
                    else if (testMode == TestMode.Ansi294_412Fog)
                    {
                        DisplayFOGMessage(ProFitStringEnums.ProFitStringKeys.MediView_WarningFOG412Text);
                    }

                    _fogMessageAlreadyBeenDisplayedSide.Add(targetSides);
                }
            }

            // Sides of the current view that are in some other test mode are exited first, without
            // a UI update. Example: Left is in 212 Fog and bias tone is entered for Binaural, so
            // Left leaves 212 Fog before bias tone is entered.
            SideHelper newTargetSide = new(SideTestModeManager.GetAnyTestModeSide().Intersect(CurrentSide));
            newTargetSide.Remove(currentTestModeSide);
            foreach (var otherTestModeSide in newTargetSide.SingleDormerex2SideIterator)
            {
                ExitTestMode(otherTestModeSide.ToFittingSide(),
                    SideTestModeManager.GetTestMode(otherTestModeSide).GetValueOrDefault(), false);
            }

            // Sides already in this mode are dropped so the service is not asked to enter it
            // again.
            targetSides = targetSides.RemoveSide(currentTestModeSide);
            // Groups the changes to all sides into one explicit binaural event transaction.
            EventTransactionContext eventTransaction = new(TransactionType.Explicit);
            using (ViewModelContext.FittingDataManager.CreateBinauralEventTransaction(eventTransaction))
            {
                foreach (var singleSide in targetSides.GetSingleDormerex2SideIterator())
                {
                    var ansiService = Instruments[singleSide].MarketedHearingAidController?.HearingAidController?
                        .GetComponent<IAnsiTestService>();

                    if (ansiService != null)
                    {
                        try
                        {
                            // Blocks until the instrument answers. A failure is only logged, and
                            // the side is still registered below with a default level.
                            testLevels[singleSide] = AsyncHelper.RunSync(() =>
                                ansiService.EnterTestModeAsync(testMode));
                        }
                        catch (Exception ex)
                        {
                            BasicLogManager.GetLogger(GetType()).Error($"Unable enter TestMode - {testMode}", ex);
                        }
                    }

                    // A muted instrument is unmuted and remembered so ExitTestMode can mute it
                    // again. An unmuted one is removed so that an old entry cannot re-mute it.
                    var muteSideManager = Instruments[singleSide].MuteSideManager;
                    if (muteSideManager.InstrumentMuted)
                    {
                        _mutedOnEnterTestModeSideHelper.Add(singleSide);
                        muteSideManager.SetMuteState(false, false);
                    }
                    else
                    {
                        _mutedOnEnterTestModeSideHelper.Remove(singleSide);
                    }

                    SideTestModeManager.Add(singleSide, testMode);
                }

                // The update covers both the sides that were already in this mode and the newly
                // entered ones.
                FittingSide updateSide = currentTestModeSide.AddSide(targetSides);
                UpdateForTestModeChange(updateSide);
                // Not awaited, so the method returns before the memory switch or the write task
                // finishes.
                _ = CheckMemoryIndexAsync(testMode);
            }


            return testLevels;
        }

        /// <summary>
        /// EnterTestMode passes false because it runs its own UpdateForTestModeChange after
        /// entering.
        /// </summary>
        internal void ExitTestMode(FittingSide side, TestMode testMode, bool updateForTestModeChange = true)
        {
            // Only sides that are both requested and in this mode are exited; if there are none,
            // the method returns.
            FittingSide exitsideList = SideTestModeManager.GetTestModeSide(testMode).Intersect(side);
            if (exitsideList == FittingSide.None) return;

            EventTransactionContext eventTransaction = new(TransactionType.Explicit);
            using (ViewModelContext.FittingDataManager.CreateBinauralEventTransaction(eventTransaction))
            {
                foreach (var singleSide in exitsideList.GetSingleDormerex2SideIterator())
                {
                    // The side is unregistered before the hardware restore, so a failed restore
                    // still leaves it out of test mode in SideTestModeManager.
                    SideTestModeManager.Remove(singleSide);
                    var ansiService = Instruments[singleSide].MarketedHearingAidController?.HearingAidController?
                        .GetComponent<IAnsiTestService>();

                    if (ansiService != null)
                    {
                        try
                        {
                            // Uses the snapshot SaveInstrumentStates stored for this side.
                            AsyncHelper.RunSync(() => _initialSideSerialization[singleSide].ExitTestModeAndRestoreInitialStateAsync(ansiService));
                        }
                        catch (Exception ex)
                        {
                            BasicLogManager.GetLogger(GetType()).Error("Unable exit test mode", ex);
                        }
                    }

                    if (_mutedOnEnterTestModeSideHelper.IsSideIncluded(singleSide.ToFittingSide()))
                    {
                        Instruments[singleSide].MuteSideManager.SetMuteState(true, false);
                        _mutedOnEnterTestModeSideHelper.Remove(singleSide);
                    }
                }

                if (updateForTestModeChange) UpdateForTestModeChange(side);
            }
        }

        /// <summary>
        /// For each side in updateSide that is shown in CurrentSide, memory buttons are disabled
        /// while that side is in a Fog mode and enabled otherwise. Model curves are refreshed for
        /// every side in updateSide, shown or not.
        /// </summary>
        private void UpdateForTestModeChange(FittingSide updateSide)
        {
            foreach (var singleSide in updateSide.GetSingleDormerex2SideIterator())
            {
                if (CurrentSide.IsSideIncluded(singleSide))
                {
                    var isEnabled = true;
                    var testModeForSide = SideTestModeManager.GetTestMode(singleSide);
                    if (testModeForSide.HasValue &&
                        (testModeForSide.Value == TestMode.Ansi294_212Fog ||
                         testModeForSide.Value == TestMode.Ansi294_412Fog))
                    {
                        isEnabled = false;
                    }

                    SetOverrideEnabledStateOfAllMemoryButtons?.Invoke(singleSide.ToFittingSide(), isEnabled, !isEnabled);
                }

                Instruments[singleSide].ForceModelCurvesChangedEvent();
            }
        }

        /// <summary>
        /// Exits every test mode enum value on the requested sides, then ends the global tinnitus
        /// pause. That call is not awaited.
        /// </summary>
        public void ReturnToUserSettings(FittingSide side)
        {
            foreach (TestMode testMode in Enum.GetValues(typeof(TestMode)))
            {
                var testSide = SideTestModeManager.GetTestModeSide(testMode).Intersect(side);
                if (testSide != FittingSide.None)
                {
                    ExitTestMode(testSide, testMode);
                }
            }

            foreach (var instrument in Instruments.ViewFrom(side))
            {
                instrument.TinnitusManager?.TinnitusPlayPauseManager?.EndGlobalTinnitusPauseAsync();
            }
        }

        private void DisplayFOGMessage(ProFitStringEnums.ProFitStringKeys stringKey)
        {
            SimpleCustomWpfMessageBox.Show(UITranslator.GetString(stringKey),
                UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.UserPres_MsgBoxHeadings_Warning),
                Shared.Framework.MVVM.MessageBoxButtons.Ok, CustomMessageBoxIcon.Warning, "");
        }

        /// <summary>
        /// Fog modes switch to memory 0 when another memory is active. Otherwise each supported
        /// instrument runs one task, awaited in turn: pending parameter values are written, or the
        /// mic volume is reset if none are pending. Example: a Fog mode with memory 0 already
        /// active falls through to the per-instrument tasks.
        /// </summary>
        public async Task CheckMemoryIndexAsync(TestMode testMode)
        {
            if (testMode is TestMode.Ansi294_212Fog or TestMode.Ansi294_412Fog && CurrentMemoryIndexProvider.CurrentMemoryIndex != 0)
            {
                await CurrentMemoryIndexProvider.SetCurrentMemoryIndexWithMediationAsync(0).ConfigureAwait(false);
            }
            else
            {
                foreach(var item in SupportedInstruments)
                {
                    if (_taskRunner is not null)
                    {
                        bool hasPendingChanges =
                            item.MarketedHearingAidController?.HearingAidController?.GetPendingParameterValues()
                                ?.Any() == true;
                        CommunicationsTask task = !hasPendingChanges
                            ? new TaskSetMicVolumeToDefault(item.Side)
                            : new TaskWriteChanges(item.Side, true);
                        await _taskRunner.ExecuteTaskAsync(task);
                    }
                }
            }
        }
       
        /// <summary>
        /// Captures only sides that have an ANSI service and no snapshot yet. Instruments with a
        /// live or cloud source are captured through the async live serialization; others get a
        /// virtual one.
        /// </summary>
        private void SaveInstrumentStates(FittingSide supportedSide)
        {
            foreach (var singleSide in supportedSide.GetSingleSideIterator())
            {
                var ansiService = Instruments[singleSide].MarketedHearingAidController?.HearingAidController?
                    .GetComponent<IAnsiTestService>();

                if (!_initialSideSerialization.SupportedSide.IsSideIncluded(singleSide) && ansiService != null)
                {
                    var captureLiveState = Instruments[singleSide].Source.IsLiveOrCloud();

                    _initialSideSerialization[singleSide] = AsyncHelper.RunSync(() =>
                        HearingAidTestInitialState.CaptureInitialStateForHearingAid(ansiService, captureLiveState));
                }
            }

            // Set even when no side was captured, for example when no instrument exposes an ANSI
            // service.
            _instrumentStatesSerialized = true;
        }

        /// <summary>
        /// ReturnToUserSettings runs before the snapshots are cleared, because each ExitTestMode it
        /// triggers reads them.
        /// </summary>
        private void RestoreAndClearInstrumentStates(FittingSide supportedSide)
        {
            ReturnToUserSettings(supportedSide);

            _initialSideSerialization.SetValues(null, null);
            _instrumentStatesSerialized = false;
        }

        /// <summary>
        /// Holds either a virtual or a live snapshot, chosen by CaptureInitialStateForHearingAid;
        /// the private constructor leaves that factory as the only way to create one.
        /// </summary>
        private record HearingAidTestInitialState
        {
            private HearingAidTestInitialState()
            {
            }

            private VirtualFittingAidState? VirtualInitialState { get; init; }
            private LiveFittingAidState? LiveInitialState { get; init; }
            public static async Task<HearingAidTestInitialState> CaptureInitialStateForHearingAid(IAnsiTestService ansiTestService, bool captureLiveState)
            {
                HearingAidTestInitialState res;
                if(captureLiveState)
                {
                    var serialization = await ansiTestService.GetLivePreTestModeSerializationAsync();
                    res = new HearingAidTestInitialState { LiveInitialState = serialization };
                }
                else
                {
                    res = new HearingAidTestInitialState {VirtualInitialState = ansiTestService.GetVirtualPreTestModeSerialization()};
                }

                return res;
            }

            public async Task ExitTestModeAndRestoreInitialStateAsync(IAnsiTestService ansiTestService)
            {
                // The virtual snapshot takes precedence. With neither set, no exit call reaches
                // the service.
                if (VirtualInitialState != null) await ansiTestService.ExitTestModeAsync(VirtualInitialState);
                else if (LiveInitialState != null) await ansiTestService.ExitTestModeAsync(LiveInitialState);
            }
        }

        /// <summary>
        /// Shows nothing if any tested side cannot communicate with a live instrument, or if no
        /// side is in a test mode. Binaural uses a combined right/left label and a separate text
        /// key; the label is formatted into the translated text.
        /// </summary>
        internal void GiveReturnToUserSettingsMessage()
        {
            var testedInstruments = SideTestModeManager.GetAnyTestModeSide();
            foreach (var side in testedInstruments.GetSingleDormerex2SideIterator())
            {
                if (!Instruments[side].CanCommunicateWithLiveInstrument)
                {
                    return;
                }
            }

            if (testedInstruments != FittingSide.None)
            {
                string leftOrRight="";
                ProFitStringEnums.ProFitStringKeys proFitStringKeys = ProFitStringEnums.ProFitStringKeys.MediView_FittingViewModel_ExitConfirmation_UserSettings;
                switch (testedInstruments)
                {
                    case FittingSide.Binaural:
                        leftOrRight = $"{UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.AdvancedPopup_Right_Small)}/{UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.AdvancedPopup_Left_Small)}";
                        proFitStringKeys = ProFitStringEnums.ProFitStringKeys.MediView_FittingViewModel_ExitConfirmation_UserSettingsForBoth;
                        break;
                    case FittingSide.Right:
                        leftOrRight = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.AdvancedPopup_Right_Small);
                        break;
                    case FittingSide.Left:
                        leftOrRight = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.AdvancedPopup_Left_Small);
                        break;
                }
                SimpleCustomWpfMessageBox.Show(string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(proFitStringKeys), leftOrRight), string.Empty, Shared.Framework.MVVM.MessageBoxButtons.Ok, CustomMessageBoxIcon.Information, "");
            }
        }
    }
}
