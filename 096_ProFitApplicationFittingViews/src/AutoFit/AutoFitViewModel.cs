/*
 * Drives an AutoFit screen for one or both hearing-aid sides: it starts and cancels AutoFit runs,
 * answers prompts from the running AutoFit routine, and turns the shared AutoFit result cache into
 * the card view models the view shows. Every refresh goes through UpdateCardState. It runs at
 * construction, on activation, on each cache SidesUpdated or current-side change while the view is
 * active, and in the finally block of each run. That method computes a nullable card layout per
 * side for the acoustic measurement and the feedback canceller, then shows either one shared card
 * or a separate card per side. A run owns a CancellationTokenSource and the IsExecutingOperation
 * flag. Both are set and cleared inside DoAutoFitOperationAsync, and the CanExecute checks of both
 * commands read them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using PRINOZO.VirtualFitting.Features.FeedbackCancellation;
using Zenrovio.Shared.Controls.WPF;
using Zenrovio.Shared.Framework.MVVM;
using Shared.Framework.MVVM;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.AutoFit;
using ProFit.Application.FittingLogicCore.Extensions;
using ProFit.Application.FittingLogicCore.FeedbackCanceller;
using ProFit.Application.FittingLogicCore.Managers;
using ProFit.Application.FittingLogicCore.Managers.AcousticOptionsAffectedFeatures;
using ProFit.Application.MVC;
using ProFit.Controls.CustomMessageCore;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using ProFit.Framework.Configuration;
using ProFitStringEnums;
using PRINOZO.Common.Extensions.System;
using ProFit.Application.FittingViews.AdjustmentBinding;

namespace ProFit.Application.FittingViews.AutoFit
{
    /// <summary>
    /// View model exported for composition as a non-shared part, so each import gets its own
    /// instance with its own event subscriptions and run state. It also serves as the
    /// IAutoFitUiMediator handed to the AutoFit routine, which calls back into the alert, query and
    /// simulated-settings methods below.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class AutoFitViewModel : SupportedSideAdjustmentFittingViewModel, IAutoFitUiMediator
    {
        /// <summary>
        /// Supplies the result cache and the AutoFit implementation; it is read once from
        /// FittingDataManager in the constructor.
        /// </summary>
        private readonly AutoFitManager _autoFitManager;
        /// <summary>
        /// Only written to after a run completes, to record that the AutoFit screen caused the
        /// latest feedback-canceller update.
        /// </summary>
        private readonly FeedbackCancellerInitializationManager _fbcManager;
        private readonly IFittingFeatureSupportService _fittingFeatureSupportService;
        private readonly IBasicLog _logger;
        /// <summary>
        /// Non-null only between the start of a run and its finally block; cancel availability
        /// depends on this.
        /// </summary>
        private CancellationTokenSource _currentCancelSource;
        /// <summary>
        /// Backing field for IsCancellingAutoFitOperation; true from a cancel request until the
        /// run's finally block clears it.
        /// </summary>
        private bool _isCancellingOperation;
        /// <summary>
        /// Backing field for IsExecutingOperation; blocks a second run and disables the run command
        /// while true.
        /// </summary>
        private bool _isExecutingOperation;

        //Highest level card viewmodels
        private AutoFitCardViewModel _acousticMeasureCard;
        /// <summary>
        /// Rebuilt by UpdateCommandCards on every refresh, always for FittingSide.Binaural, so one
        /// command card covers both sides.
        /// </summary>
        private AutoFitCardViewModel _commandsCard;
        /// <summary>
        /// Non-null only when UpdateCardState chose a single shared column; otherwise the per-side
        /// FeedbackCancellerCards pair holds the cards.
        /// </summary>
        private AutoFitCardViewModel _sharedFeedbackCancellerCard;
        /// <summary>
        /// True when the cards are shown per side, so the view labels each column with its side.
        /// </summary>
        private bool _displayColumnHeaders;

        /// <summary>
        /// Backing field for DisplayAutoExperienceManagerWarning, set by UpdateInstructionString.
        /// </summary>
        private bool _displayAutoExperienceManagerWarning;

        /// <summary>
        /// Per-side acoustic cards, filled only when the sides differ; both entries are reset to
        /// null when a shared card is shown instead.
        /// </summary>
        public PairViewModel<AutoFitCardViewModel> AcousticMeasureCards { get; } =
            new PairViewModel<AutoFitCardViewModel>(null, null);

        /// <summary>
        /// Per-side feedback-canceller cards, with the same per-side/shared rule as
        /// AcousticMeasureCards.
        /// </summary>
        public PairViewModel<AutoFitCardViewModel> FeedbackCancellerCards { get; } =
            new PairViewModel<AutoFitCardViewModel>(null, null);

        /// <summary>
        /// Card shown in place of the status grid when ShowStatusGrid is false; created once in the
        /// constructor with the NotRun layout.
        /// </summary>
        private AutoFitCardViewModel _noStatusGridCard;
        /// <summary>
        /// Backing field for ShowStatusGrid, recomputed on every UpdateCardState call.
        /// </summary>
        private bool _showStatusGrid;
        /// <summary>
        /// Starts as FittingSide.None; this class only exposes it through the FeedbackMissingSide
        /// property.
        /// </summary>
        private FittingSide _feedbackMissingSide = FittingSide.None;

        /// <summary>
        /// Fails fast when fittingFeatureSupportService is null, then builds both commands before
        /// the first UpdateCardState call, which needs them. It creates the no-status card and
        /// fills every card property from the current cache so the view has content before
        /// activation.
        /// </summary>
        [ImportingConstructor]
        public AutoFitViewModel(IFittingViewModelContext context, IFittingFeatureSupportService fittingFeatureSupportService)
            : base(context)
        {
            // ThrowIfNull yields the argument itself, so the null check and the assignment happen
            // in one step.
            _fittingFeatureSupportService = fittingFeatureSupportService.ThrowIfNull("fittingFeatureSupportService");
            _logger = BasicLogManager.GetLogger(typeof(AutoFitViewModel));
            _autoFitManager = FittingDataManager.AutoFitManager;
            _fbcManager = FittingDataManager.FBCInitializationManager;
            UriCommandResolver = context.NavigationServices.UriCommandResolver;


            // The run command is asynchronous; its CanExecute is re-queried whenever
            // IsExecutingOperation changes or the cache or current side changes.
            DoAutoFitOperationCommand = new AsyncDelegateCommand(ExecuteAutoFitOperation, CanExecuteAutoFitOperation); //CanExecuteAutofitOperation tied to IsExecutingOperation
            CancelAutoFitOperationCommand = new DelegateCommand(ExecuteCancelAutoFitOperation, CanExecuteCancelAutoFitOperation); //CanExecuteCancelAutofitOperation tied to IsCancellingOperation
            NoStatusGridCard = new AutoFitCardViewModel(AutoFitCardLayout.NotRun, this, FittingSide.Binaural);
            // Initial refresh: the cache may already hold results from an earlier run, so the
            // cards reflect it right away.
            UpdateCardState(_autoFitManager.AutoFitResultCache);
        }

        public IUriCommandResolver UriCommandResolver { get; }

        //General UI Events
        protected override void SetActive()
        {
            // Refresh first, because cache or side changes made while inactive were not observed,
            // then subscribe so later changes arrive as events.
            UpdateCardState(_autoFitManager.AutoFitResultCache);
            ViewModelContext.CurrentSideProvider.CurrentSideChanged += CurrentSideProvider_CurrentSideChanged;
            _autoFitManager.AutoFitResultCache.SidesUpdated += AutoFitResultCache_SideUpdated;
            base.SetActive();
        }

        protected override void SetInactive()
        {
            // Mirrors SetActive: unsubscribing keeps an inactive view from refreshing and avoids
            // adding the same handler twice on the next activation.
            ViewModelContext.CurrentSideProvider.CurrentSideChanged -= CurrentSideProvider_CurrentSideChanged;
            _autoFitManager.AutoFitResultCache.SidesUpdated -= AutoFitResultCache_SideUpdated;
            base.SetInactive();
        }

        /// <summary>
        /// Raised when the cache updates per-side results, including during a run. Both commands'
        /// CanExecute may depend on the new state (executable sides, running subroutines), so both
        /// are re-queried before the cards are rebuilt.
        /// </summary>
        private void AutoFitResultCache_SideUpdated(object sender, FittingSideValueChangedEventArgs<IReadOnlyPair<AdaptedAutoFitResult>> e)
        {
            DoAutoFitOperationCommand.FireCanExecuteChanged();
            CancelAutoFitOperationCommand.FireCanExecuteChanged();
            UpdateCardState(_autoFitManager.AutoFitResultCache);
        }

        /// <summary>
        /// The run command's CanExecute intersects the executable sides with CurrentSide, and the
        /// cards and command layout are computed for the current side, so both are refreshed.
        /// </summary>
        private void CurrentSideProvider_CurrentSideChanged(object sender, EventArgs e)
        {
            DoAutoFitOperationCommand.FireCanExecuteChanged();
            UpdateCardState(_autoFitManager.AutoFitResultCache);
        }

        // ************************************
        // AutoFit UI Commands
        // ************************************
        public DelegateCommand CancelAutoFitOperationCommand { get; }
        public AsyncDelegateCommand DoAutoFitOperationCommand { get; }

        /// <summary>
        /// Indicates an Autofit operation has been cancelled and is attempting to end ASAP.
        /// Ties to Cancel Command.
        /// </summary>
        public bool IsCancellingAutoFitOperation
        {
            get { return _isCancellingOperation; }
            set
            {
                // SetProperty returns true only on an actual change, so CanExecuteChanged fires
                // once per transition rather than on every assignment.
                if (SetProperty(ref _isCancellingOperation, value, "IsCancellingAutoFitOperation"))
                {
                    CancelAutoFitOperationCommand.FireCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Indicates an autofit operation is currently in progress.
        /// Ties to DoAutoFit Command.
        /// </summary>
        public bool IsExecutingOperation
        {
            get { return _isExecutingOperation; }
            set
            {
                // On each change the run command is re-evaluated, and the feature support service
                // is told, since supported features may depend on whether a run is in progress.
                if (SetProperty(ref _isExecutingOperation, value, "IsExecutingOperation"))
                {
                    DoAutoFitOperationCommand.FireCanExecuteChanged();
                    _fittingFeatureSupportService.FireSupportedFeaturesChanged();
                }
            }
        }

        // ************************************
        // AutoFit UI Events
        // Called by the internal Autofit Implementation
        // ************************************
        /// <summary>
        /// called when the Autofit Routine failed to an unhandled exception
        /// </summary>
        public void AlertUnexpectedException()
        {
            // Dispatcher.Invoke runs the message box synchronously on the UI thread, so the caller
            // blocks until the user closes it even when it calls from another thread.
            System.Windows.Application.Current.Dispatcher.Invoke(
                    () =>
                        SimpleCustomWpfMessageBox.Show(
                            UITranslator.GetFormattedString(ProFitStringKeys.GenericRoutineFailed, UITranslator.GetString(ProFitStringKeys.ACC_SPLDevelopment)),
                            UITranslator.GetString(ProFitStringKeys.GenericRoutineFailedTitle), //AutoFit Routine Failed
                            MessageBoxButtons.OK,
                            CustomMessageBoxIcon.Warning
                        )
            );
        }

        /// <summary>
        /// called when Autofit is about to be run on a side that has potentially corrupt driver sensitivity values
        /// </summary>
        /// <param name="corruptReceiverSides">the sides that are potentially corrupt</param>
        /// <returns>whether the user has chosen to override to go forward with Meas or Match anyway</returns>
        public bool AlertAndQueryInvalidTransducerSensitivities(FittingSide corruptReceiverSides)
        {
            // The side-dependent text is built before switching to the UI thread;
            // FormatPluralSideString chooses between the two prompt strings based on
            // corruptReceiverSides.
            var prompt = ProFit.Application.FittingLogicCore.Extensions.EnumToCatStringMapper.FormatPluralSideString(corruptReceiverSides,
                                                                                                                      UITranslator.GetString(ProFitStringKeys.InvalidTransducerSensitivityWarningMessagePrompt1), //"Transducer sensitivity values may not be valid for {0}"
                                                                                                                      UITranslator.GetString(ProFitStringKeys.InvalidTransducerSensitivityWarningMessagePrompt2),  //"Transducer sensitivity values may not be valid for"
                                                                                                                      SideStringStyle.ShortString, SideStringPluralOption.AllowSinglePlural);
            // Returns false unless the app setting
            // AutoFitInvalidTransducerSensitivityAllowContinue is true and the user answers Yes. A
            // missing setting counts as false through GetValueOrDefault, and because &&
            // short-circuits, the second Yes/No box appears only when the setting allows it.
            return System.Windows.Application.Current.Dispatcher.Invoke(
                () =>
                    {
                        //Prompt user to tell them there's a problem.
                        SimpleCustomWpfMessageBox.Show(prompt,
                                                                                                                          UITranslator.GetString(ProFitStringKeys.InvalidTransducerSensitivityWarningTitle), //"Calibration Values out of range",
                                                                                                                          MessageBoxButtons.OK,
                                                                                                                          CustomMessageBoxIcon.Warning);

                        //If configuration allows, offer them important prompt #2 - if they want to continue anyway.
                        return AppConfigSettings.GetAppSettingBool("AutoFitInvalidTransducerSensitivityAllowContinue").GetValueOrDefault() &&
                               SimpleCustomWpfMessageBox.Show("Receiver had out of bounds values. Would you like to perform AutoFit anyway? Results may vary.",
                                                                                                                              UITranslator.GetString(ProFitStringKeys.InvalidTransducerSensitivityWarningTitle), //"Calibration Values out of range",
                                                                                                                              MessageBoxButtons.YesNo,
                                                                                                                              CustomMessageBoxIcon.Warning) == "Yes";
                    }
            );
        }
        
        /// <summary>
        /// Stores the builders on the shared AutoFit manager, where the simulated-settings dialog
        /// reads them, and only then navigates to the dialog so the data is in place when it opens.
        /// </summary>
        public void UpdateSimulatedAutoFitSettings(IReadOnlyPair<AutoFitSimulatedResultBuilder> simulatedResultBuilders,
                                                   FittingSide runOnSide)
        {
            _autoFitManager.SimulatedResultBuildersForDialog = simulatedResultBuilders;
            ViewModelContext.NavigationServices.NavigateToSimulateAutoFitSettingsDialog.Execute(null);
        }

        /// <summary>
        /// Runnable only when no run is active and at least one side the cache marks executable
        /// lies within CurrentSide.
        /// </summary>
        private bool CanExecuteAutoFitOperation(object arg)
        {
            return !IsExecutingOperation && (_autoFitManager.AutoFitResultCache.CanExecuteSide.Intersect(CurrentSide) != FittingSide.None);
        }

        private bool CanExecuteCancelAutoFitOperation(object a)
        {
            // True when any side is currently running the TargetMatch subroutine; cancelling is
            // refused during that stage.
            bool tuneEarModelInProgress = _autoFitManager.AutoFitResultCache.CurrentRunningSubroutines.Any(sub => sub == AutoFitSubroutineType.TargetMatch);
            // Cancel needs an active run (a live token source), no cancel already in progress, and
            // no TargetMatch stage running.
            return (_currentCancelSource != null) && !IsCancellingAutoFitOperation && !tuneEarModelInProgress;
        }

        /// <summary>
        /// Returns false when the checker's prompt rejects continuing on runOnSide; otherwise it
        /// clears the affected feature data and returns true. ConfigureAwait(false) lets the
        /// clearing finish off the UI thread; the caller's own await resumes on the UI thread.
        /// </summary>
        private async Task<bool> HandleAffectedFeatures(FittingSide runOnSide)
        {
            var affectedChecker = new AutoFitAffectedFeatureChecker(Instruments);

            if (!affectedChecker.CheckFeaturesAndPromptUserIfNecessary(runOnSide, false))
            {
                return false;
            }

            await affectedChecker.ClearFeatureDataIfNecessaryAsync().ConfigureAwait(false);

            return true;
        }

        /// <summary>
        /// Runs one AutoFit operation under a UI-blocking context. An early return, a completed run
        /// and an exception all pass through the finally block, which refreshes the cards and then
        /// clears the token source, the cancel flag and the executing flag, in that order.
        /// </summary>
        private async Task DoAutoFitOperationAsync(AutoFitOperation operation)
        {
            // AutoFitOperation.None is a no-op, and it returns before any state or UI blocking is
            // set up.
            if (operation == AutoFitOperation.None)
            {
                return;
            }

            try
            {
                // The using block disposes the blocking context on every exit path, including the
                // early return when the affected-feature check is declined.
                using (ViewModelContext.NavigationServices.AcquireUIBlockingContext(UIActionCategory.FittingAction))
                {
                    // Set first, so the run command reports not executable for the whole run,
                    // including the affected-feature prompt.
                    IsExecutingOperation = true;
                    // The side is captured once, so a later CurrentSide change does not change
                    // which side this run targets.
                    FittingSide operationSide = CurrentSide;
                    // A fresh source per run; the cancel command and its CanExecute use this
                    // instance until finally sets it to null.
                    _currentCancelSource = new CancellationTokenSource();

                    // ConfigureAwait(true) resumes on the UI thread, where the following property
                    // sets and view model updates must happen.
                    if (!await HandleAffectedFeatures(operationSide).ConfigureAwait(true))
                    {
                        return;
                    }

                    //Will throw if FBC is currently not initialized.
                    await _autoFitManager.AutoFitImplementation.RunAutoFitOnSideAsync(operationSide, operation, _autoFitManager.AutoFitResultCache, this, _currentCancelSource.Token)
                                         .ConfigureAwait(true);
                    // Reached only when the run completes without throwing; a cancellation that
                    // ends in an exception skips it and goes through the catch block.
                    _fbcManager.LastUpdateTriggerSource = FeedbackCancellerUpdateSource.AutoFitScreen;
                }
            }
            catch (Exception ex)
            {
                // Any exception from the affected-feature handling or the run is logged and shown
                // to the user, not rethrown, so the async command task itself completes normally.
                _logger.Error("Auto Fit Routine failed to unexpected exception", ex);
                System.Windows.Application.Current.Dispatcher.Invoke(
                    () => SimpleCustomWpfMessageBox.Show(UITranslator.GetFormattedString(ProFitStringKeys.GenericRoutineFailed, UITranslator.GetString(ProFitStringKeys.ACC_SPLDevelopment)),
                                                                                                                        UITranslator.GetString(ProFitStringKeys.GenericRoutineFailedTitle), //AutoFit Routine Failed
                                                       MessageBoxButtons.OK,
                                                       CustomMessageBoxIcon.Warning)
                );
                // The finally block that follows calls UpdateCardState, which recomputes
                // ShowStatusGrid and CommandsCard from the cache right after these assignments.
                ShowStatusGrid = false;
                CommandsCard = new AutoFitCardViewModel(AutoFitCardLayout.CommandLayoutNotRun, this, FittingSide.Binaural);
            }
            finally
            {
                // Cards are rebuilt before the flags are cleared, so the refresh still sees the
                // run as active; clearing IsExecutingOperation last re-enables the run command
                // only after the cards are current.
                UpdateCardState(_autoFitManager.AutoFitResultCache);
                _currentCancelSource = null;
                IsCancellingAutoFitOperation = false;
                IsExecutingOperation = false;
            }
        }

        /// <summary>
        /// Entry point of DoAutoFitOperationCommand; the operation to run arrives as the command
        /// parameter.
        /// </summary>
        private async Task ExecuteAutoFitOperation(object arg)
        {
            // We only run one autofit operation at a time.
            if (IsExecutingOperation)
            {
                // A second request while a run is active is ignored.
                return;
            }

            AutoFitOperation operation;
            // A null or non-AutoFitOperation parameter fails the is-check and throws, so the view
            // must bind CommandParameter to an AutoFitOperation value.
            if (arg is AutoFitOperation)
            {
                operation = (AutoFitOperation)arg;
            }
            else
            {
                throw new ArgumentException("Argument passed must be of type AutoFitOperation. Use CommandParameter to pass in this operation type.", "arg");
            }

            await DoAutoFitOperationAsync(operation);
        }

        /// <summary>
        /// A request without an active run does nothing. The flag is set before Cancel so the
        /// cancel command disables itself before any cancellation callbacks run.
        /// </summary>
        private void ExecuteCancelAutoFitOperation(object a)
        {
            if (_currentCancelSource != null)
            {
                IsCancellingAutoFitOperation = true;
                _currentCancelSource.Cancel();
            }
        }

        /// <summary>
        /// Shared card used when both sides are shown as one column; null when per-side cards are
        /// in use.
        /// </summary>
        public AutoFitCardViewModel SharedAcousticMeasureCard
        {
            get { return _acousticMeasureCard; }
            set { SetProperty(ref _acousticMeasureCard, value, "SharedAcousticMeasureCard"); }
        }

        /// <summary>
        /// Replaced with a new card view model on every refresh rather than updated in place, so
        /// the view rebinds to the new layout.
        /// </summary>
        public AutoFitCardViewModel CommandsCard
        {
            get { return _commandsCard; }
            set { SetProperty(ref _commandsCard, value, "CommandsCard"); }
        }

        public AutoFitCardViewModel SharedFeedbackCancellerCard
        {
            get { return _sharedFeedbackCancellerCard; }
            set { SetProperty(ref _sharedFeedbackCancellerCard, value, "SharedFeedbackCancellerCard"); }
        }

        public bool DisplayColumnHeaders
        {
            get { return _displayColumnHeaders; }
            set { SetProperty(ref _displayColumnHeaders, value, "DisplayColumnHeaders"); }
        }

        public bool DisplayAutoExperienceManagerWarning
        {
            get { return _displayAutoExperienceManagerWarning; }
            set { SetProperty(ref _displayAutoExperienceManagerWarning, value, "DisplayAutoExperienceManagerWarning"); }
        }

        /// <summary>
        /// The first column shows the right side and the second the left; each is enabled when
        /// CurrentSide includes that side.
        /// </summary>
        public bool FirstColumnEnabled => CurrentSide.IsSideIncluded(PRINOZO.Common.ComponentFramework.Data.Side.Right);
        public bool SecondColumnEnabled => CurrentSide.IsSideIncluded(PRINOZO.Common.ComponentFramework.Data.Side.Left);

        public FittingSide FeedbackMissingSide
        {
            get { return _feedbackMissingSide; }
            set { SetProperty(ref _feedbackMissingSide, value, "FeedbackMissingSide"); }
        }

        /// <summary>
        /// Assigned once in the constructor; later refreshes only toggle ShowStatusGrid.
        /// </summary>
        public AutoFitCardViewModel NoStatusGridCard
        {
            get { return _noStatusGridCard; }
            set { SetProperty(ref _noStatusGridCard, value, "NoStatusGridCard"); }
        }

        /// <summary>
        /// True when any side has a non-NotInitialized acoustic layout or a result state other than
        /// NotRun; otherwise NoStatusGridCard is shown.
        /// </summary>
        public bool ShowStatusGrid
        {
            get { return _showStatusGrid; }
            set { SetProperty(ref _showStatusGrid, value, "ShowStatusGrid"); }
        }

        /// <summary>
        /// Maps each side's cache entries to an acoustic card layout. It returns null when the
        /// side's result state or completed operation is missing, and InProgress while any
        /// subroutine runs on that side. Otherwise the layout follows the result state, and Success
        /// also depends on which operation completed. For example, Success with Calibrate gives
        /// OperationCompletedSuccessMeasureOnly, and NotRun on an AutoFit-enabled side gives
        /// OperationPreviouslyCompleted.
        /// </summary>
        private IReadOnlyPair<AutoFitCardLayout?> GetAcousticMeasureLayout(IAutoFitResultCache resultCache)
        {
            return Pair.Create<AutoFitCardLayout?>(
                               side =>
                               {
                                   var resultState = resultCache.ResultStates[side];
                                   var operationCompleted = resultCache.CompletedOperations[side];
                                   // Both values are needed below (resultState.Value and the
                                   // Success sub-switch), so a side missing either gets no layout.
                                   if (!resultState.HasValue || !operationCompleted.HasValue)
                                   {
                                       return null;
                                   }
                                   else if (resultCache.CurrentRunningSubroutines[side] != AutoFitSubroutineType.None)
                                   {
                                       return AutoFitCardLayout.InProgress;
                                   }

                                   var autoFitIsEnabledOnSide = resultCache.AutoFitEnabledSide.IsSideIncluded(side);
                                   AutoFitCardLayout output;
                                   switch (resultState.Value)
                                   {
                                       case AutoFitResultState.NotRun:
                                           // A side with no run in this cache but with AutoFit
                                           // enabled is shown as completed earlier; otherwise it
                                           // is not initialized.
                                           output = autoFitIsEnabledOnSide ? AutoFitCardLayout.OperationPreviouslyCompleted : AutoFitCardLayout.NotInitialized;
                                           break;
                                       case AutoFitResultState.Disconnected:
                                           output = AutoFitCardLayout.Disconnected;
                                           break;
                                       case AutoFitResultState.NotCompleted:
                                           output = AutoFitCardLayout.NotInitialized;
                                           break;
                                       case AutoFitResultState.UnreliableMeasureFirst:
                                           output = AutoFitCardLayout.UnreliableMeasurementFirst;
                                           break;
                                       case AutoFitResultState.WearDetectionFirst:
                                           output = AutoFitCardLayout.WearDetectionFirst;
                                           break;
                                       case AutoFitResultState.LeakDetectedFirst:
                                           output = AutoFitCardLayout.LeakDetectionFirst;
                                           break;
                                       case AutoFitResultState.UnreliableMeasureRepeat:
                                           output = AutoFitCardLayout.UnreliableMeasurementRepeat;
                                           break;
                                       // Leak and wear repeats share one ErrorPathRepeat layout,
                                       // while their first occurrences have separate layouts.
                                       case AutoFitResultState.LeakDetectedRepeat:
                                           output = AutoFitCardLayout.ErrorPathRepeat;
                                           break;
                                       case AutoFitResultState.WearDetectionRepeat:
                                           output = AutoFitCardLayout.ErrorPathRepeat;
                                           break;
                                       case AutoFitResultState.Success:
                                           switch (operationCompleted)
                                           {
                                               case AutoFitOperation.None:
                                                   output = AutoFitCardLayout.OperationPreviouslyCompleted;
                                                   break;
                                               case AutoFitOperation.Calibrate:
                                                   output = AutoFitCardLayout.OperationCompletedSuccessMeasureOnly;
                                                   break;
                                               case AutoFitOperation.TargetMatch:
                                               case AutoFitOperation.CalibrateAndTargetMatch:
                                                   output = AutoFitCardLayout.OperationCompletedSuccess;
                                                   break;
                                               default:
                                                   // Any AutoFitOperation member not listed throws, so
                                                   // a new operation value needs a case here.
                                                   throw new ArgumentOutOfRangeException("operationCompleted", $"{operationCompleted}: value out of range");
                                           }
                                           break;
                                       default:
                                           // Likewise a new AutoFitResultState value must be
                                           // mapped here, or every refresh that reaches it throws.
                                           throw new ArgumentOutOfRangeException("resultState", $"{resultState}: value out of range");
                                   }

                                   return output;
                               }
                              );
        }

        /// <summary>
        /// Central refresh. It updates the text properties, computes the per-side acoustic and
        /// feedback-canceller layouts, decides between the status grid and the no-status card, then
        /// between one shared column and two per-side columns, and finally rebuilds the command
        /// card.
        /// </summary>
        private void UpdateCardState(IAutoFitResultCache resultCache)
        {
            // The operation-complete strings are updated before any card is created, since the
            // card text builders below read OperationCompleteString.
            UpdateInstructionString(resultCache);
            UpdateOperationCompleteString(resultCache);
            UpdateProgressStrings(resultCache);
            //Each of these sets up each side's card's layout, before trying to consolidate the cards into just one if
            //the card properties are the same across both sides, except for side.
            var acousticMeasureLayouts = GetAcousticMeasureLayout(resultCache);
            var feedbackCancellerLayouts = GetFeedbackCancellerLayout(resultCache);
            //We check if the autofit 'playback' status grid has anything (whether it's because they're still measuring, or because it's
            // a disconnected state, or because FBC is already initialized error.
            var atLeastOneRetrievedCardLayout = acousticMeasureLayouts.Any(a => a != AutoFitCardLayout.NotInitialized);

            //If we have a layout to show, let's show the status grid(it shows the 'news banner of auto fit).
            //Otherwise it just shows the "no status" card.
            var atLeastOneFittingResultState = resultCache.ResultStates.Any(st => st != AutoFitResultState.NotRun);
            ShowStatusGrid = atLeastOneRetrievedCardLayout || atLeastOneFittingResultState;

            // Null means two columns; a value names the side the single shared column represents.
            FittingSide? singleColumnSource = GetSingleColumnSource(acousticMeasureLayouts, feedbackCancellerLayouts);
            if (!singleColumnSource.HasValue)
            {
                //The two sides are not the same, so we'll make a line per side card.
                DisplayColumnHeaders = true;
                //Translate all the 'card layout' state enums into wpf autofit card view models that will subscribe to those states.
                AcousticMeasureCards.SetValues(acousticMeasureLayouts.Convert((layout, side) => new AutoFitCardViewModel(layout.Value, this, side.ToFittingSide())));
                FeedbackCancellerCards.SetValues(feedbackCancellerLayouts.Convert((layout, side) => new AutoFitCardViewModel(layout.Value, this, side.ToFittingSide())));
                SharedAcousticMeasureCard = null;
                SharedFeedbackCancellerCard = null;
            }
            else
            {
                //The two sides are the same value... so we'll draw 1 card to represent -the- state of both.
                DisplayColumnHeaders = false;
                // The single-column side is reduced to one side with ForceMonaural so it can index
                // the per-side pairs; the card itself still receives the full singleColumnSource
                // value.
                var fitSide = singleColumnSource.Value.ForceMonaural();
                // ReSharper disable PossibleInvalidOperationException
                // ReSharper disable PossibleInvalidCastExceptionToNullableType
                SharedAcousticMeasureCard = new AutoFitCardViewModel(acousticMeasureLayouts[fitSide].Value, this, singleColumnSource.Value);
                // ReSharper restore PossibleInvalidCastExceptionToNullableType
                // ReSharper restore PossibleInvalidOperationException
                AcousticMeasureCards.SetValues(null, null);
                SharedFeedbackCancellerCard = new AutoFitCardViewModel(feedbackCancellerLayouts[fitSide].Value, this, singleColumnSource.Value);
                FeedbackCancellerCards.SetValues(null, null);
            }

            //Force enabled property to fire, which will in turn fire other properties bound to AutoFitCardViewModel.
            OnPropertyChanged("FirstColumnEnabled");
            // The column-enabled properties are computed from CurrentSide without backing fields,
            // so they are raised explicitly on every refresh.
            OnPropertyChanged("SecondColumnEnabled");
            UpdateCommandCards(resultCache);
        }

        /// <summary>
        /// Only the first value the running-subroutine pair yields decides the text; None clears
        /// it. Any other subroutine value throws, so new subroutine types need a case.
        /// </summary>
        private void UpdateProgressStrings(IAutoFitResultCache resultCache)
        {
            var subroutine = resultCache.CurrentRunningSubroutines.FirstOrDefault();
            switch (subroutine)
            {
                case AutoFitSubroutineType.None:
                    ProgressString = string.Empty;
                    break;
                case AutoFitSubroutineType.Calibrate:
                    ProgressString = UITranslator.GetString(ProFitStringKeys.AutoFitInProgressInit);
                    break;
                case AutoFitSubroutineType.Measure:
                    ProgressString = UITranslator.GetString(ProFitStringKeys.AutoFitInProgressMeasuring);
                    break;
                case AutoFitSubroutineType.TargetMatch:
                    ProgressString = UITranslator.GetString(ProFitStringKeys.AutoFitInProgressTuningEarModel);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("subroutine", $"{subroutine}: value out of range");
            }
        }

        /// <summary>
        /// The warning shows when any side with AutoExperience enabled lies within CurrentSide.
        /// </summary>
        private void UpdateInstructionString(IAutoFitResultCache resultCache)
        {
            //Show the warning if AutoExperience has been enabled on any of the current sides.
            DisplayAutoExperienceManagerWarning = resultCache.AutoExperienceEnabledSide.Intersect(CurrentSide) != FittingSide.None;
        }

        /// <summary>
        /// A non-binaural SupportedSide always gives a single column for that side. For a binaural
        /// screen, one Binaural column is used only when both layout pairs match across sides and
        /// both sides are current. For example, equal acoustic layouts but FbcNotInitialized on one
        /// side and FeedbackMeasured on the other gives null, meaning two columns.
        /// </summary>
        private FittingSide? GetSingleColumnSource(IReadOnlyPair<AutoFitCardLayout?> acousticMeasureLayouts,
                                                                                                                                         IReadOnlyPair<AutoFitCardLayout?> feedbackCancellerLayouts)
        {
            if (SupportedSide != FittingSide.Binaural)
            {
                return SupportedSide;
            }

            // Equals on nullable layouts treats two nulls as equal, so two sides with no state
            // also merge into one column.
            bool sidesAreTheSameMeas = Equals(acousticMeasureLayouts.Left, acousticMeasureLayouts.Right);
            bool sidesAreTheSameFbc = Equals(feedbackCancellerLayouts.Left, feedbackCancellerLayouts.Right);
            bool isCurrentlyBinaural = CurrentSide == FittingSide.Binaural;

            // If both sides have the same state and the two lines are being rendered to the user
            // as being the same state.
            if (sidesAreTheSameMeas && sidesAreTheSameFbc && isCurrentlyBinaural)
            {
                return FittingSide.Binaural;
            }
            return null;
        }

        /// <summary>
        /// Chooses the command card layout by priority: any run in progress on the current sides,
        /// then nothing completed, then any anomaly, then the least complete operation. Min
        /// compares the enum's underlying values, so AutoFitOperation's declaration order decides
        /// which operation counts as least complete.
        /// </summary>
        private void UpdateCommandCards(IAutoFitResultCache resultCache)
        {
            // op.Value requires a completed-operation value for every current side; a missing one
            // throws here.
            var minimumCompletedOperation = resultCache.CompletedOperations.ViewFrom(CurrentSide).Select(op => op.Value).Min();
            var anyHasAnomaly = resultCache.AnomalyInfo.ViewFrom(CurrentSide).Any(anomaly => anomaly.FoundAnomalyFlags != AutoFitAnomalyFlags.None);
            var anyAutoFitInProgress = resultCache.CurrentRunningSubroutines.ViewFrom(CurrentSide).Any(subroutine => subroutine != AutoFitSubroutineType.None);
            AutoFitCardLayout nextState;
            if (anyAutoFitInProgress)
            {
                nextState = AutoFitCardLayout.CommandLayoutCancel;
            }
            else if (minimumCompletedOperation == AutoFitOperation.None)
            {
                // With nothing completed, the after-measure-and-match commands appear only when
                // AutoFit is enabled on all of CurrentSide; if the enabled sides cover only part
                // of it, the intersection differs from CurrentSide and the not-run commands are
                // shown.
                nextState = resultCache.AutoFitEnabledSide.Intersect(CurrentSide) == CurrentSide ? AutoFitCardLayout.CommandLayoutAfterMeasureAndMatch : AutoFitCardLayout.CommandLayoutNotRun;
            }
            else if (anyHasAnomaly)
            {
                nextState = AutoFitCardLayout.CommandLayoutErrorPath;
            }
            else
            {
                switch (minimumCompletedOperation)
                {
                    case AutoFitOperation.Calibrate:
                        nextState = AutoFitCardLayout.CommandLayoutAfterMeasureOnly;
                        break;
                    case AutoFitOperation.TargetMatch:
                    case AutoFitOperation.CalibrateAndTargetMatch:
                        nextState = AutoFitCardLayout.CommandLayoutAfterMeasureAndMatch;
                        break;
                    default:
                        // None was handled earlier, so reaching the default means an operation
                        // this switch does not list.
                        throw new ArgumentOutOfRangeException("minimumCompletedOperation", $"{minimumCompletedOperation}: value out of range");
                }
            }

            // Always created for Binaural; one command card drives both sides.
            CommandsCard = new AutoFitCardViewModel(nextState, this, FittingSide.Binaural);
        }

        /// <summary>
        /// Maps each side's feedback-canceller state to a card layout: null stays null, and a
        /// running Calibrate subroutine shows InProgress. Unlike the acoustic card, only Calibrate
        /// counts here as in progress; Measure or TargetMatch still show the stored state.
        /// </summary>
        private IReadOnlyPair<AutoFitCardLayout?> GetFeedbackCancellerLayout(IAutoFitResultCache resultCache)
        {
            return resultCache.FbcState.Convert<AutoFitCardLayout?>((result, side) =>
                                                {
                                                    if (result == null)
                                                    {
                                                        return null;
                                                    }
                                                    if (resultCache.CurrentRunningSubroutines[side] == AutoFitSubroutineType.Calibrate)
                                                    {
                                                        return AutoFitCardLayout.InProgress;
                                                    }

                                                    switch (result)
                                                    {
                                                        case FeedbackCancellerInitializationState.Initialized:
                                                            return AutoFitCardLayout.FeedbackMeasured;
                                                        case FeedbackCancellerInitializationState.Failed:
                                                            return AutoFitCardLayout.FeedbackNotMeasured;
                                                        case FeedbackCancellerInitializationState.NotInitialized:
                                                            return AutoFitCardLayout.FbcNotInitialized;
                                                        default:
                                                            // An unmapped FeedbackCancellerInitializationState
                                                            // throws on the next refresh.
                                                            throw new ArgumentOutOfRangeException();
                                                    }
                                                });
        }

        /// <summary>
        /// Builds the per-side prefix text for the error and result strings. A side not in the Run
        /// state, or one whose completed operation is neither CalibrateAndTargetMatch nor Calibrate
        /// (such as TargetMatch alone), gets an empty string.
        /// </summary>
        private void UpdateOperationCompleteString(IAutoFitResultCache resultCache)
        {
            var strings = Pair.Create(side =>
            {
                var sr = resultCache.AutoFitOperationState[side];
                if (sr != AutoFitState.Run)
                {
                    return "";
                }
                else if (resultCache.CompletedOperations[side].Value == AutoFitOperation.CalibrateAndTargetMatch)
                {
                    return UITranslator.GetString(ProFitStringKeys.AutoFitCompleteAdvPrompt);
                }
                else if (resultCache.CompletedOperations[side].Value == AutoFitOperation.Calibrate)
                {
                    return UITranslator.GetString(ProFitStringKeys.AutoFitCompleteMeasurePrompt);
                }
                else
                {
                    return "";
                }
            });
            // Both sides are written together so the card text builders read a consistent pair.
            OperationCompleteString.SetValues(strings);
        }

        //-----------------------
        //Autofit Specific strings
        //-----------------------
        public string FbcUri => FittingViewId.FeedbackCanceller.EnumToUriString();

        /// <summary>
        /// Starts as two empty strings; UpdateOperationCompleteString refills both entries on every
        /// refresh.
        /// </summary>
        public PairViewModel<string> OperationCompleteString { get; } = new PairViewModel<string>("", "");
        private string _progressString = "";

        /// <summary>
        /// Set only by UpdateProgressStrings; empty when no subroutine runs on the side it checks.
        /// </summary>
        public string ProgressString
        {
            get { return _progressString; }
            set { SetProperty(ref _progressString, value, "ProgressString"); }
        }

        /// <summary>
        /// Uses the plural form only when cardSide names more than one side, per
        /// RequireMultiplePluralForm.
        /// </summary>
        public string GetSidedFeedbackMissingTitle(FittingSide cardSide)
        {
            return cardSide.FormatPluralSideString(UITranslator.GetString(ProFitStringKeys.FeedbackNotMeasured), 
                                                   UITranslator.GetString(ProFitStringKeys.FeedbackNotMeasuredPlural), 
                                                   SideStringStyle.FullString, 
                                                   SideStringPluralOption.RequireMultiplePluralForm);
        }

        /// <summary>
        /// Joins the side's operation-complete prefix and the leak text with a space; an empty
        /// prefix leaves a leading space, for example " " plus the leak text. A Binaural card uses
        /// the both-sides text and reads the prefix of the side ForceMonaural returns.
        /// </summary>
        public string GetSidedLeakFirstString(FittingSide side)
        {
            var sideStr = side == FittingSide.Binaural ? UITranslator.GetString(ProFitStringKeys.AcousticLeakBothSides) : UITranslator.GetString(ProFitStringKeys.AcousticLeakSingleSide);
            var preStr = OperationCompleteString[side.ForceMonaural()];
            return string.Join(" ", preStr, sideStr);
        }

        /// <summary>
        /// Same prefix-and-text pattern as the leak string, with the both-sides severity text for a
        /// Binaural card.
        /// </summary>
        public string GetSidedUnreliableMeasurementFirstString(FittingSide side)
        {
            var sideStr = side == FittingSide.Binaural ? UITranslator.GetString(ProFitStringKeys.AcousticSeverityErrorBothSides) : UITranslator.GetString(ProFitStringKeys.AcousticUnreliableMeasurementFirst);
            var preStr = OperationCompleteString[side.ForceMonaural()];
            return string.Join(" ", preStr, sideStr);
        }

        /// <summary>
        /// The repeat text has no both-sides variant, so only the prefix depends on side.
        /// </summary>
        public string GetSidedUnreliableMeasurementRepeatString(FittingSide side)
        {
            var sideStr = UITranslator.GetString(ProFitStringKeys.AcousticUnreliableMeasurementRepeat);
            var preStr = OperationCompleteString[side.ForceMonaural()];
            return string.Join(" ", preStr, sideStr);
        }

        public string GetSidedWearDetectionFirstString(FittingSide side)
        {
            var sideStr = side == FittingSide.Binaural ? UITranslator.GetString(ProFitStringKeys.AcousticWearDetectionNeededBothSides) : UITranslator.GetString(ProFitStringKeys.AcousticWearDetectionNeeded);
            var preStr = OperationCompleteString[side.ForceMonaural()];
            return string.Join(" ", preStr, sideStr);
        }

        /// <summary>
        /// Shared by the wear and leak repeat layouts, which both map to ErrorPathRepeat.
        /// </summary>
        public string GetSidedWearOrLeakRepeatString(FittingSide side)
        {
            var sideStr = side == FittingSide.Binaural ? UITranslator.GetString(ProFitStringKeys.AcousticSeverityErrorRepeatBothSides) : UITranslator.GetString(ProFitStringKeys.AcousticSeverityErrorRepeat);
            var preStr = OperationCompleteString[side.ForceMonaural()];
            return string.Join(" ", preStr, sideStr);
        }

        /// <summary>
        /// Unlike the other builders this adds no operation-complete prefix; only Binaural chooses
        /// the both-sides prompt.
        /// </summary>
        public string GetSidedDisconnectionString(FittingSide side)
        {
            return (side == FittingSide.Binaural) ? UITranslator.GetString(ProFitStringKeys.AcousticBinauralDisconnectionPrompt) : UITranslator.GetString(ProFitStringKeys.AcousticMonauralDisconnectionPrompt);
        }
    }
}
