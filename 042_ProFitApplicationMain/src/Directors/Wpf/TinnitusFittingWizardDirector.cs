using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;

using Zenrovio.Shared.Controls.WPF;

using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Tinnitus;

using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews;
using ProFit.Application.FittingViews.FittingGraphs;
using ProFit.Application.FittingViews.Tinnitus;
using ProFit.Application.Main.Dialogs;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.TasksAndTaskRunner.Tasks;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using static ProFit.Application.FittingViews.Tinnitus.TinnitusFittingWizardViewModel;

namespace ProFit.Application.Main.Directors.Wpf
{
    /// <summary>
    /// Custom-stimulus wizard dialog: it measures each supported ear, then applies or rolls back
    /// the stimulus and restores the mute and playback state.
    /// </summary>
    public class TinnitusFittingWizardDirector : FittingDirector, ICurrentGraphTypeProvider
    {
        private TinnitusFittingWizardView View { get; }
        private TinnitusFittingWizardViewModel ViewModel { get; }

        /// <summary>
        /// Mute state per side starts false/false and is overwritten on Show for every supported
        /// side.
        /// </summary>
        private readonly Pair<bool> _initialMuteState = new Pair<bool>(false, false);
        //if the properties are not set when we close, we reset them back to how it was before entering the wizard
        private readonly Pair<TinnitusStimulusMode> _initialStimulusMode = new Pair<TinnitusStimulusMode>();
        /// <summary>
        /// Null means the side was never cached; the cancel path reads .Value, so each side it
        /// visits must have been cached.
        /// </summary>
        private readonly Pair<bool?> _initialStimulusPaused = new Pair<bool?>(); 

        private bool _wasWizardCanceled;

        private readonly FittingGraphViewModel _rightFittingGraphViewModel;
        private readonly FittingGraphViewModel _leftFittingGraphViewModel;
        private readonly TinnitusFittingGraph _rightTinnitusFittingGraph;
        private readonly TinnitusFittingGraph _leftTinnitusFittingGraph;
        private readonly IPromptForAutoSleepTinnitusConflict _promptForAutoSleepTinnitusConflict;
        private FittingSide _sideThatWasActiveUponEnteringTinnitusWizard;

        public TinnitusFittingWizardDirector(WPFFittingDialog parentDialog)
             : base(parentDialog)
        {
            parentDialog.Title = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Tinnitus_FittingWizard);
            parentDialog.SetValue(AutomationProperties.AutomationIdProperty, "TinnitusFittingWizardDialog");
            View = new TinnitusFittingWizardView()
            {
                Width = 950
            };

            // This container is disposed right after composition, and only the exported objects
            // are kept.
            using (var container = Controller.CreateFittingChildContainer(new DataContextServiceProvider(State)))
            {
                ViewModel = container.GetExportedValue<TinnitusFittingWizardViewModel>();
                _promptForAutoSleepTinnitusConflict = container.GetExportedValue<IPromptForAutoSleepTinnitusConflict>();
            }
            View.DataContext = ViewModel;

            // A graph is built only for sides whose instrument supports the wizard, so either
            // graph field can stay null.
            if (FittingSideExtensions.IsSideIncluded(FeatureSupportedSide, FittingSide.Right))
            {
                using (var container = Controller.CreateFittingChildContainer())
                {
                    AttributedModelServices.ComposeExportedValue(container, Side.Right);
                    AttributedModelServices.ComposeExportedValue(container, FittingSide.Right);
                    _rightFittingGraphViewModel = container.GetExportedValue<FittingGraphViewModel>();
                    _rightFittingGraphViewModel.CurrentGraphTypeProvider = this;
                    // Both graphs get the same offset and mediator so they stay in step when
                    // linked.
                    _rightFittingGraphViewModel.ScrollOffset = 100;
                    _rightFittingGraphViewModel.TinnitusCuesMediator = TinnitusCuesMediator.Instance;
                }
                ViewModel.RightFittingGraphViewModel = _rightFittingGraphViewModel;
                _rightTinnitusFittingGraph = new TinnitusFittingGraph()
                {
                    Width = double.NaN,
                    Height = double.NaN,
                    DataContext = _rightFittingGraphViewModel,
                    TopMargin = 18
                };

                View.RightGraph = _rightTinnitusFittingGraph;
            }
            if (FittingSideExtensions.IsSideIncluded(FeatureSupportedSide, FittingSide.Left))
            {
                using (var container = Controller.CreateFittingChildContainer())
                {
                    AttributedModelServices.ComposeExportedValue(container, Side.Left);
                    AttributedModelServices.ComposeExportedValue(container, FittingSide.Left);
                    _leftFittingGraphViewModel = container.GetExportedValue<FittingGraphViewModel>();
                    _leftFittingGraphViewModel.CurrentGraphTypeProvider = this;
                    _leftFittingGraphViewModel.ScrollOffset = 100;
                    _leftFittingGraphViewModel.TinnitusCuesMediator = TinnitusCuesMediator.Instance;
                }
                ViewModel.LeftFittingGraphViewModel = _leftFittingGraphViewModel;
                _leftTinnitusFittingGraph = new TinnitusFittingGraph()
                {
                    Width = double.NaN,
                    Height = double.NaN,
                    DataContext = _leftFittingGraphViewModel,
                    TopMargin = 18
                };

                View.LeftGraph = _leftTinnitusFittingGraph;
            }
            // Graphs are cross-linked only when both sides exist.
            if (_rightFittingGraphViewModel != null && _leftFittingGraphViewModel != null)
            {
                _rightFittingGraphViewModel.OtherGraphViewModel = _leftFittingGraphViewModel;
                _leftFittingGraphViewModel.OtherGraphViewModel = _rightFittingGraphViewModel;
            }
        }

        public FittingGraphType GetCurrentlyDisplayedGraphType()
        {
            return FittingGraphType.TinnitusWizard;
        }

        public override void Show()
        {
            if (IsShowing)
                return;

            // The side is saved before any change so Hide can restore it in its finally block.
            _sideThatWasActiveUponEnteringTinnitusWizard = State.CurrentSide; 
            // currently the wizard is forced to cover both sides then when saving tinnitus changes are applied to all supported sides
            // we need to set the current side back to what it was when we enter/exit the tinnitus wizard only
            if (State.SupportedSide == FittingSide.Binaural)
            {
                if (FeatureSupportedSide.IsSingleSide())
                    State.CurrentSide = FeatureSupportedSide; //when we're a single side, the best choice is to reset the current side to the one device that has tinnitus
            }

            // The cache must be filled before the undo transaction starts, so it holds pre-wizard
            // values for the apply decision in Hide.
            CacheInitialTinnitusEnabledState();

            ViewModel.FeatureSupportedSide = FeatureSupportedSide; //we need to update the supported side 

            // Everything changed in the wizard falls inside this transaction; Hide always rolls it
            // back.
            GlobalFittingData.Instance.UndoMgr.UndoTransactionBegin(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Tinnitus_FittingWizard_Initialize_UndoLabel));
            Dialog.Content = View; 
            ViewModel.IsActive = true;
            ViewModel.CloseRequested += ViewModel_CloseRequested;
            // Muting comes last, after the close handler is attached.
            SetInitialMuteStateHearingAids();
            base.Show();
        }

        // we want to store the initial enabled state so we can use this to determine whether to apply or not
        private void CacheInitialTinnitusEnabledState()
        {
            // Only wizard-supported sides are cached; lookups in Hide for other sides read the
            // default values.
            foreach (var fittingInstrument in State.FittingInstruments.ViewFrom(FeatureSupportedSide))
            {
                var tinnitusFeature = fittingInstrument.VirtualHearingAid.GetComponent<ITinnitusFeature>();
                _initialStimulusMode[fittingInstrument.Side] = tinnitusFeature.FeaturePresets[fittingInstrument.CurrentPresetIndex].TinnitusStimulusMode.Position;
                _initialStimulusPaused[fittingInstrument.Side] = !fittingInstrument.TinnitusManager.TinnitusPlayPauseManager.IsPlayingIntent;
            }
        }

        private void SetInitialMuteStateHearingAids()
        {
            foreach (var fittingInstrument in State.FittingInstruments.ViewFrom(State.SupportedSide)) //super weird hearing aids also need to be muted even though the tinnitus graphs are not active
            {
                _initialMuteState[fittingInstrument.Side] = fittingInstrument.MuteSideManager.InstrumentMuted;
                // A side that supports the wizard gets SetMuteState(false, …); a side that does
                // not gets true.
                bool unMuteAndEnableCustomStimulus = !fittingInstrument.TinnitusManager.IsCustomStimulusWizardSupported;
                fittingInstrument.MuteSideManager.SetMuteState(unMuteAndEnableCustomStimulus, false);
            }
        }

        public override void Hide()
        {
            if (!IsShowing)
                return;

            ViewModel.IsActive = false;
            ViewModel.CloseRequested -= ViewModel_CloseRequested;

            // Mute states are reset before rollback so the undo does not replay against mixed mute
            // states.
            ResetWizardMuteStates();

            // The flag is copied because it is cleared below but still needed after the undo
            // block.
            var wasWizardCanceled = _wasWizardCanceled;

            try
            {
                if (_wasWizardCanceled)
                {
                    _wasWizardCanceled = false;
                    GlobalFittingData.Instance.UndoMgr.UndoTransactionRollBack();
                }
                else
                {
                    // Measurement edits are dropped, and the final values are then written in a
                    // fresh transaction of their own.
                    GlobalFittingData.Instance.UndoMgr.UndoTransactionRollBack(); //rolls back measurements data from within the wizard right before we try to apply the final values to the hearing aids
                    GlobalFittingData.Instance.UndoMgr.UndoTransactionBegin(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Tinnitus_FittingWizard_Stimulus_UndoLabel));

                    FittingSide sideThatWasOriginallyVisible = State.CurrentSide; //only apply the final values based on the graphs that were visible when we opened the wizard
                    ViewModel.SetFinalStimulusValues(sideThatWasOriginallyVisible);

                    var sidesWithValidMeasurements = GetSidesWithValidMeasurements(sideThatWasOriginallyVisible);
                    // Example: visible Both, valid only Right gives invalid Left.
                    var sidesWithInvalidMeasurements = sideThatWasOriginallyVisible.RemoveSide(sidesWithValidMeasurements);

                    var originalStimulusModeSidesWhereUsingCustom = _initialStimulusMode.ViewFrom(sideThatWasOriginallyVisible)
                                                                                        .GetTrueSide(x => x == TinnitusStimulusMode.Custom);

                    var originalStimulusModeSidesWhereNotUsingCustom = sideThatWasOriginallyVisible.RemoveSide(originalStimulusModeSidesWhereUsingCustom);

                    //The wizard also cause the custom stimulus graph to become visible and the UI visibility bindings are synced up upon show (after this close method is called)
                    //Unfortunately, because of the way the Graph/Wizard views/viewmodels are currently handled with the current way DI Composition Containers work we can only perform logic prior to "after show" which is too late for tinnitus
                    //Therefore we need to verify whether or not to show the custom stimulus prompt on close if it's visible and show it if it is since user interactions with the other parent views will be thwarted since the wizard is technically
                    //still open although hidden
                    if (originalStimulusModeSidesWhereUsingCustom != FittingSide.None)
                        ViewModel.TargetMatchDevicesAlreadyUsingCustomStimulus(sidesWithValidMeasurements); //must call before applying tinnitus values

                    if (sidesWithInvalidMeasurements != FittingSide.None)
                        ViewModel.AlertUserToErrorsApplyingStimulusIfNeeded(sidesWithInvalidMeasurements); //the sidesWithInvalidMeasurements value is just used to display the plural form of hearing aids (only visual). sidesWithInvalidMeasurements is not used to actually determine where the error messages are reported

                    GlobalFittingData.Instance.UndoMgr.UndoTransactionEnd();

                    // Only sides that were not already Custom and whose measurements are valid
                    // remain as candidates for enabling the custom shape.
                    var remainingOriginalStimulusMode = originalStimulusModeSidesWhereNotUsingCustom.RemoveSide(sidesWithInvalidMeasurements);

                    //Auto Sleep Dependency:
                    //Located in BinauralFittingViewModel since it's fairly generic logic that will be applied to most every subclass (taken from legacy profit - basically "Once custom stimulus enabled, re-enable Tinnitus. (Only when tinnitus is off)")
                    //  Whether to make the modal dialog visible (Which will also disable auto sleep).
                    if (remainingOriginalStimulusMode != FittingSide.None && VerifyCanSetCustomStimulusEnabled(remainingOriginalStimulusMode))
                        ViewModel.TrySetCustomShape(sidesWithValidMeasurements);
                }
                // Each supported side's contexts are refreshed in parallel once the undo work is
                // done.
                if (State.FittingDataManager.CommServices.CommunicationsManager.TaskRunner != null) // Redundant null check needed by Unit Test - People testing other directors.
                {
                    Parallel.ForEach(FeatureSupportedSide.GetSingleDormerex2SideIterator(), singleSide =>
                                                                                       {
                                                                                           var task = new TaskRefreshContexts(singleSide);
                                                                                           State.FittingDataManager.CommServices.CommunicationsManager.TaskRunner.ExecuteTask(task, new CancellationToken());
                                                                                       });
                }

                if (wasWizardCanceled)
                {
                    ResetTinnitusStimulusMuteStates();
                }
                else
                {
                    // A save pauses playback on all supported instruments; this assumes every one
                    // has a play/pause manager when any has.
                    if (State.SupportedFittingInstruments.Any(f => f.TinnitusManager.TinnitusPlayPauseManager != null))
                        State.SupportedFittingInstruments
                              .ForEach(f => AsyncHelper.RunSync(() => f.TinnitusManager.TinnitusPlayPauseManager.SetPlayingAsync(false)));
                }
            
                base.Hide();
            }
            finally
            {
                // These steps run even if the apply or rollback throws, so mute, side and wizard
                // status are always restored.
                CheckForTinnitusTooLoud();
                RestoreInitialMuteState();
                State.CurrentSide = _sideThatWasActiveUponEnteringTinnitusWizard;
                State.SupportedFittingInstruments.ForEach(fi => fi.TinnitusManager.CustomStimulusWizardStatus = TinnitusWizardStatus.None);
            }
        }

        /// <summary>
        /// Returns the union of sides whose custom-stimulus values pass validation; None if no side
        /// does.
        /// </summary>
        private FittingSide GetSidesWithValidMeasurements(FittingSide sidesToCheck)
        {
            var sidesWithValidMeasurements = FittingSide.None;

            foreach (var fittingInstrument in State.FittingInstruments.ViewFrom(sidesToCheck))
            {
                var tinnitusFeature = fittingInstrument.VirtualHearingAid.GetComponent<ITinnitusFeature>();
                if (tinnitusFeature.CustomStimulusSubFeature.ValuesAreValidForCustomStimulus())
                    sidesWithValidMeasurements = sidesWithValidMeasurements.AddSide(fittingInstrument.Side);
            }

            return sidesWithValidMeasurements;
        }

        //Currently Auto Sleep and Tinnitus use the same audio player so we need to petition user to disable AutoSleep if they accept the custom stimulus settings so we don't interfere with their tinnitus settings 
        private bool VerifyCanSetCustomStimulusEnabled(FittingSide sidesToCheck)
        {
            // A prompt is shown only when Auto Sleep is on and some checked side started with
            // tinnitus Off; otherwise this returns true without asking.
            return !_promptForAutoSleepTinnitusConflict.IsAutoSleepEnabled()         //if Auto Sleep is disabled just set the Custom Stimulus with no need to prompt with dialog
                    || !sidesToCheck.GetSingleSideIterator().Any(side => _initialStimulusMode[side] == TinnitusStimulusMode.Off) // If one of our graphs has an off albeit Custom or not, we require our prompt
                    || _promptForAutoSleepTinnitusConflict.ShowPromptToAcceptTinnitusEnable();
        }
        
        //Because of the way the Graph/Wizard views/viewmodels are currently handled with the current way DI Composition Containers work
        //We should only perform reset events once upon close of the wizard
        //On close we want to reset the mute state to how it was before the wizard so the user can properly
        //access the graph page or can properly close the dialog without executing all over again
        //We need to make sure the graphs are muted as not to give the graph page inconsistent states
        private void ResetWizardMuteStates()
        {
            //we need to put all graphs back on the mute state since it was before the wizard. The wizard
            //muted all graphs because not to conflict/distract the audio
            foreach (var fittingInstrument in State.FittingInstruments.ViewFrom(State.SupportedSide)) //super weird hearing aids also need to be muted even though the tinnitus graphs are not active
            {
                var fittingInstrumentMuteState = fittingInstrument.MuteSideManager;
                // Every supported instrument is muted with the microphone unmuted, so the graph
                // page sees one consistent state.
                fittingInstrumentMuteState.SetMuteState(true, false);
                fittingInstrumentMuteState.SetMicrophoneMuteState(false);
            }
        }

        // in the event the user canceled the wizard
        private void ResetTinnitusStimulusMuteStates()
        {
            // Playback is restored from the cached paused flags; Value throws for any supported
            // side that was never cached.
            if (State.SupportedFittingInstruments.Any(f => f.TinnitusManager.TinnitusPlayPauseManager != null))
                _initialStimulusPaused.ViewFrom(State.SupportedSide)
                                    .ForEachSide((paused, side) => AsyncHelper.RunSync(() => State.FittingInstruments[side].TinnitusManager.TinnitusPlayPauseManager.SetPlayingAsync(!paused.Value)));
            else
                State.SupportedFittingInstruments.ForEach(f => f.TinnitusManager.TinnitusPlayPauseManager?.SetPlayingAsync(true));
        }

        //on close of the wizard we still need to verify whether tinnitus is too loud for the hearing aids we had just done custom stimulus on 
        private void CheckForTinnitusTooLoud()
        {
            foreach (var fittingInstrument in State.FittingInstruments.ViewFrom(State.SupportedSide))
            {
                fittingInstrument.TinnitusManager.CalculateTinnitusTooLoudAndFireEventsIfChanged(fittingInstrument.CurrentPresetIndex);
            }
        }

        private void RestoreInitialMuteState()
        {
            foreach (var fittingInstrument in State.FittingInstruments.ViewFrom(State.SupportedSide))
            {
                // The second argument is true here, unlike the false used while the wizard is
                // open.
                fittingInstrument.MuteSideManager.SetMuteState(_initialMuteState[fittingInstrument.Side], true);
            }
        }

        private void ViewModel_CloseRequested(object sender, CloseRequestedEventArgs e)
        {
            // The flag must be set before ForceClose, since closing runs Hide, which reads it.
            _wasWizardCanceled = e.WasCanceled;
            Dialog?.ForceClose();
        }

        /// <summary>
        /// Sides whose instrument supports the custom-stimulus wizard; None if no instrument
        /// supports it.
        /// </summary>
        public override FittingSide FeatureSupportedSide
            => State.SupportedFittingInstruments.GetTrueSide(fi => fi.TinnitusManager.IsCustomStimulusWizardSupported);
    }
}
