/*
 * Presents one fitting side's automatic gain acclimation to a WPF view and carries out the user's
 * actions on that side. Read-only properties are computed on each read from the side's sub-feature
 * and from adjustments held by the parent view model, so nothing is cached here. Commands delegate
 * to the parent or change the sub-feature inside an undo or event transaction. After the state
 * changes, they call UpdateUI, either here or on the parent, to raise property and CanExecute
 * notifications. The parent supplies the feature lookup, instruments, transaction manager, current
 * side and the starting-level and pause adjustments.
 */
using System;
using System.Globalization;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.GainAcclimation;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.EventTransactions;
using ProFit.Controls.CustomMessageCore;
using ProFit.Controls.General.WPF;
using ProFit.DataTracking;
using ProFit.Framework.Components;
using ProFitStringEnums;
using Zenrovio.Shared.Framework.MVVM;
using DialogResult = Shared.Framework.MVVM.DialogResult;
using MessageBoxButtons = Shared.Framework.MVVM.MessageBoxButtons;

namespace ProFit.Application.FittingViews.ExperienceManager
{
    /// <summary>
    /// Bound to a single side. Its commands' CanExecute checks gate every action on the parent's
    /// current side including this side.
    /// </summary>
    public class AutoAcclimationSingleSideViewModel : PropertyChangedViewModel
    {
        private readonly AutoAcclimationViewModel _parentViewModel;
        /// <summary>
        /// Fetched once at construction and may be null, which is why most getters use
        /// null-conditional access and fall back to false, empty or zero.
        /// </summary>
        private readonly IAutomaticGainAcclimationSubFeature _automaticGainAcclimationSubFeature;
        private readonly FittingSide _side;

        public AutoAcclimationSingleSideViewModel(
                    AutoAcclimationViewModel parentViewModel,
                    FittingSide side)
        {
            _parentViewModel = parentViewModel;
            // The feature is looked up through the parent rather than passed in, so this instance
            // keeps whatever object the parent returned at construction time.
            _automaticGainAcclimationSubFeature = parentViewModel.GetAutoAccFeatureForSide(side);
            _side = side;
        }

        public bool AutoAccIsInSetup
        {
            get
            {
                return _automaticGainAcclimationSubFeature?.State == AutomaticGainAcclimationState.Setup;
            }
        }

        /// <summary>
        /// Both timing states count as in progress. This flag gates the pause/resume and reset
        /// commands.
        /// </summary>
        public bool AutoAccIsInProgress
        {
            get
            {
                return _automaticGainAcclimationSubFeature?.State == AutomaticGainAcclimationState.TimingCountdown ||
                        _automaticGainAcclimationSubFeature?.State == AutomaticGainAcclimationState.TimingWearOnly;
            }
        }

        public bool AutoAccIsComplete
        {
            get
            {
                return _automaticGainAcclimationSubFeature?.State == AutomaticGainAcclimationState.Complete;
            }
        }

        public string AutoAccState
        {
            get
            {
                return GetTranslatedStateString(_automaticGainAcclimationSubFeature?.State);
            }
        }

        /// <summary>
        /// A null state, or any state without a case below (such as Finished), yields an empty
        /// string rather than a label.
        /// </summary>
        internal static string GetTranslatedStateString(AutomaticGainAcclimationState? state)
        {
            if (state.HasValue)
            {
                switch (state.Value)
                {
                    case AutomaticGainAcclimationState.TimingWearOnly:
                        return UITranslator.GetString(ProFitStringKeys.XMANAG_AUTOACC_PROGRESS_WEARONLY);

                    case AutomaticGainAcclimationState.TimingCountdown:
                        return UITranslator.GetString(ProFitStringKeys.XMANAG_AUTOACC_PROGRESS_COUNTDOWN);

                    case AutomaticGainAcclimationState.Setup:
                        return UITranslator.GetString(ProFitStringKeys.XMANAG_AUTOACC_PROGRESS_SETUP);

                    case AutomaticGainAcclimationState.Complete:
                        return UITranslator.GetString(ProFitStringKeys.XMANAG_AUTOACC_PROGRESS_COMPLETE);
                }
            }

            return string.Empty;
        }

        private DelegateCommand _toggleEnabledCommand;

        public DelegateCommand ToggleEnabledCommand
        {
            get
            {
                if (_toggleEnabledCommand == null)
                {
                    // Execution is handed to the parent, which owns enabling. It is only allowed
                    // while the parent's current side includes this side.
                    _toggleEnabledCommand = new DelegateCommand(
                        _ => _parentViewModel.ToggleEnabled(_side),
                        _ => _parentViewModel.CurrentSide.IsSideIncluded(_side));
                }

                return _toggleEnabledCommand;
            }
        }

        private DelegateCommand _toggleStartingLevelCommand;

        public DelegateCommand ToggleStartingLevelCommand
        {
            get
            {
                if (_toggleStartingLevelCommand == null)
                {
                    // The parameter must be an NGIOptionAdjustmentChoice<int>, and this side's
                    // adjustment must be an NGIOptionAdjustmentViewModel<int>. Otherwise the cast
                    // or the member access throws.
                    _toggleStartingLevelCommand = new DelegateCommand(
                        param =>
                        {
                            (_parentViewModel.StartingLevelAdjustment.AdjustmentForSide(_side) as
                                NGIOptionAdjustmentViewModel<int>).SelectedChoice =
                                (NGIOptionAdjustmentChoice<int>) param;

                            // Only this side's notifications are raised after the selection
                            // changes, so the StartingLevel1Selected/StartingLevel2Selected
                            // bindings refresh.
                            UpdateUI();
                        },
                        param => _parentViewModel.StartingLevelAdjustment?.AdjustmentForSide(_side)?.IsEnabled ?? false);
                }

                return _toggleStartingLevelCommand;
            }
        }

        public bool StartingLevel1Selected => IsStartingLevelSelected(1);
        public bool StartingLevel2Selected => IsStartingLevelSelected(2);
        /// <summary>
        /// Returns true when the adjustment's selected choice has the given position. During setup
        /// this also requires the adjustment to be enabled and the side included. While timing or
        /// complete, the selection is shown regardless of those two checks. For example, a complete
        /// side with position 2 selected reports StartingLevel2Selected even if the adjustment is
        /// disabled.
        /// </summary>
        private bool IsStartingLevelSelected(int level)
        {
            var adjust = _parentViewModel.StartingLevelAdjustment?.AdjustmentForSide(_side) as
                NGIOptionAdjustmentViewModel<int>;

            if (adjust == null)
            {
                return false;
            }

            return (AutoAccIsInProgress || AutoAccIsComplete ||
               (adjust.IsEnabled && _parentViewModel.CurrentSide.IsSideIncluded(_side))) &&
               adjust.SelectedChoice.Position == level;
        }

        public string TimeRemainingInDays
        {
            get {
                    // With no feature, the text is empty rather than a zero-day count.
                    if (_automaticGainAcclimationSubFeature != null)
                    {
                        return GetDaysRemainingString(_automaticGainAcclimationSubFeature.DaysRemaining);
                    }

                    return string.Empty;
                    
                }
        }

        /// <summary>
        /// Only exactly one day uses the singular format. Zero and any other count use the plural
        /// "time left" format with the number substituted, for example 0 or 5.
        /// </summary>
        private string GetDaysRemainingString(int days)
        {
            if (days == 1)
            {
                return string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringKeys.FM_NGI_AUTO_ACC_DAYS_REMAINING_SINGULAR), days);
            }

            return string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringKeys.XMANAG_AUTOACC_TIMELEFT), days);
        }

        public bool StartLevelIsTwo
        {
            get {
                // False when the feature is null, because the lifted comparison of a null position
                // with 2 is false.
                return _automaticGainAcclimationSubFeature?.StartingLevel.Position == 2;
                }
        }

        /// <summary>
        /// Maps percent complete onto a 0–90 degree arc. With starting level two there are two
        /// steps of 45 degrees, and the first step is counted as already done. For example, 50%
        /// gives 45 + 50*45/100 = 67.5. With one step of 90 degrees, 50% gives 45.
        /// </summary>
        public double ProgressDegrees
        {
            get {
                if (_automaticGainAcclimationSubFeature != null)
                {
                    var numSteps = StartLevelIsTwo ? 2 : 1;
                    var progressDegreePerStep = 90.0 / numSteps;

                    var progressDegrees = (numSteps - 1) * 45.0 + ((_automaticGainAcclimationSubFeature.PercentComplete * progressDegreePerStep) / 100.0);

                    // Clamping keeps percentages outside 0–100 from drawing past either end of the
                    // arc.
                    return Math.Min(90, Math.Max(0, progressDegrees));
                }

                return 0;
            }
        }

        private DelegateCommand _syncWithOtherSideCommand;

        public DelegateCommand SyncWithOtherSideCommand
        {
            get
            {
                if (_syncWithOtherSideCommand == null)
                {
                    _syncWithOtherSideCommand = new DelegateCommand(
                        param =>
                        {
                            // The transaction and curve refresh run on the instrument for this
                            // side only, even though the sync may use data from the other side.
                            var instrument = _parentViewModel.GetInstrument(_side.ToSide());

                            var context = new EventTransactionContext(TransactionType.ChangeExperienceSettings)
                            {
                                UndoText = UITranslator.GetString(ProFitStringKeys.AUTOACCLIM_SYNC_ACTION_NAME)
                            };

                            // Disposing the transaction closes it with the undo text set above, so
                            // the sync and the parent's UI refresh both happen inside it.
                            using (instrument.CreateEventTransaction(context))
                            {
                                _automaticGainAcclimationSubFeature.SyncWithOtherSide();

                                _parentViewModel.UpdateUI();
                            }

                            // The automatic gain acclimation modifications do not perform a ForceModelCurvesChangedEvent when updating the model. Therefore it must be done here.
                            instrument.ForceModelCurvesChangedEvent();

                            // Tracking runs only after the transaction has closed and the curves
                            // have been refreshed.
                            TrackData.TrackAutoAccSync(true);
                        },
                        param => IsSyncEnabled && _parentViewModel.CurrentSide.IsSideIncluded(_side));
                }

                return _syncWithOtherSideCommand;
            }
        }

        /// <summary>
        /// True only when a sync would change something. That requires both sides to have a
        /// feature, neither to be Finished, not both to be in Setup, and the same duration
        /// position. Then step times or days remaining must differ. For example, equal durations
        /// with 10 days left on one side and 7 on the other enable sync. Equal days with matching
        /// step times disable it.
        /// </summary>
        public bool IsSyncEnabled
        {
            get
            {
                if (_automaticGainAcclimationSubFeature ==  null)
                {
                    return false;
                }

                if (_automaticGainAcclimationSubFeature.State == AutomaticGainAcclimationState.Finished)
                {
                    return false;
                }

                // Uses GetOppositeSide here, while GetFeatureForOtherSide below uses OtherSide.
                var otherSidesFeature =  _parentViewModel.GetAutoAccFeatureForSide((_side.GetOppositeSide()));

                if (otherSidesFeature == null)
                {
                    return false;
                }

                if (otherSidesFeature.State == AutomaticGainAcclimationState.Finished)
                {
                    return false;
                }

                if (otherSidesFeature.State == AutomaticGainAcclimationState.Setup && _automaticGainAcclimationSubFeature.State == AutomaticGainAcclimationState.Setup)
                {
                    return false;
                }

                // determine whether they're currently synced off of the selected duration
              
                if (!_automaticGainAcclimationSubFeature.Duration.Position.Equals(otherSidesFeature.Duration.Position))
                {
                    return false;
                }

                var isStepTimesDifferent = !_automaticGainAcclimationSubFeature.IsStepTimeTheSameAsTheOtherSide(otherSidesFeature);

                var isNumStepsDifferent = (_automaticGainAcclimationSubFeature.DaysRemaining !=
                                          otherSidesFeature.DaysRemaining);

                // return true if the two sides are NOT synced
                return isNumStepsDifferent || isStepTimesDifferent;
            }
        }

        public string PauseResumeButtonLabel
        {
            get
            {
                // The label is empty unless this side's pause adjustment exists and is enabled. A
                // selected adjustment means paused, so the button then offers Resume.
                if (_parentViewModel.IsPausedAdjustment?.GetAdjustment(_side) is IBooleanAdjustmentViewModel adjustment && adjustment.IsEnabled)
                {
                    return adjustment.IsSelected
                        ? UITranslator.GetString(ProFitStringKeys.RESUME)
                        : UITranslator.GetString(ProFitStringKeys.PAUSE);
                }
                return string.Empty;
            }
        }

        public bool IsPaused
        {
            get
            {
                var adjustment = _parentViewModel.IsPausedAdjustment?.GetAdjustment(_side);
                // Requires the adjustment to be both enabled and selected. A disabled but selected
                // adjustment does not count as paused.
                return adjustment != null && adjustment.IsEnabled && adjustment.IsSelected;
            }
        }

        public string PauseResumeButtonTooltip
        {
            get
            {
                if (_parentViewModel.IsPausedAdjustment?.GetAdjustment(_side) is IBooleanAdjustmentViewModel adjustment && adjustment.IsEnabled)
                {
                    return adjustment.IsSelected
                            ? UITranslator.GetString(ProFitStringKeys.AUTOACCLIM_RESUME_DESCRIPTION)
                            : UITranslator.GetString(ProFitStringKeys.AUTOACCLIM_PAUSE_DESCRIPTION);
                }
                return string.Empty;
            }
        }

        private DelegateCommand _togglePauseResumeCommand;

        public DelegateCommand TogglePauseResumeCommand
        {
            get
            {
                if (_togglePauseResumeCommand == null)
                {
                    _togglePauseResumeCommand = new DelegateCommand(
                        _ =>
                        {
                            // Begin and end bracket the flip so that it becomes a single undo
                            // step. The undo text is only known after the flip direction has been
                            // decided.
                            GlobalFittingData.Instance.UndoMgr.UndoTransactionBegin(null);

                            // The execute path assumes IsPausedAdjustment and this side's
                            // adjustment are non-null. CanExecute checks only side inclusion and
                            // progress.
                            var isCurrentlyPaused = _parentViewModel.IsPausedAdjustment.GetAdjustment(_side).IsSelected;

                            _parentViewModel.IsPausedAdjustment.GetAdjustment(_side).IsSelected = !isCurrentlyPaused;

                            // The text names the action just performed: flipping from paused
                            // records a resume, and flipping from running records a pause.
                            var undoText = isCurrentlyPaused
                                               ? UITranslator.GetString(ProFitStringKeys.AA_RESUME_UNDO)
                                               : UITranslator.GetString(ProFitStringKeys.AA_PAUSE_UNDO);

                            GlobalFittingData.Instance.UndoMgr.UndoTransactionEnd(undoText);

                            UpdateUI();
                        },
                        _ => _parentViewModel.CurrentSide.IsSideIncluded(_side) && AutoAccIsInProgress);
                }

                return _togglePauseResumeCommand;
            }
        }

        private DelegateCommand _resetCommand;

        public DelegateCommand ResetCommand
        {
            get
            {
                if (_resetCommand == null)
                {
                    _resetCommand = new DelegateCommand(
                        param =>
                        {
                            ResetAutoAcc();
                        },
                        param => AutoAccIsInProgress && _parentViewModel.CurrentSide.IsSideIncluded(_side));
                }

                return _resetCommand;
            }
        }

        /// <summary>
        /// Asks for confirmation, chooses whether to reset one side or both, and resets the chosen
        /// features inside one transaction. It then forces a curve refresh on each affected
        /// instrument and refreshes the parent UI.
        /// </summary>
        private void ResetAutoAcc()
        {
            var title = UITranslator.GetString(ProFitStringKeys.XMANAG_AUTOACC_RESET_CONFIRM);
            var message = UITranslator.GetString(ProFitStringKeys.XMANAG_AUTOACC_RESET_DETAIL);

            // The dialog returns a string, so it is compared with the text of DialogResult.OK. Any
            // other answer, including Cancel, leaves everything untouched.
            if (SimpleCustomWpfMessageBox.Show(title, message, MessageBoxButtons.OKCancel, CustomMessageBoxIcon.Question) != DialogResult.OK.ToString())
            {
                return;
            }

            var sideToReset = _side;

            // if both sides are timing then reset both
            var otherSidesFeature = GetFeatureForOtherSide();
            // Both sides are reset only when the parent is working binaurally and the other side
            // is also timing. For example, a left-side reset while the right side is in countdown
            // becomes a binaural reset. If the right side is in Setup, only the left side is
            // reset.
            if (otherSidesFeature != null &&_parentViewModel.CurrentSide == FittingSide.Binaural)
            {
                if (otherSidesFeature.State == AutomaticGainAcclimationState.TimingWearOnly || 
                    otherSidesFeature.State == AutomaticGainAcclimationState.TimingCountdown)
                {
                    sideToReset = FittingSide.Binaural;
                }
            }

            var context = new EventTransactionContext(TransactionType.ChangeExperienceSettings)
            {
                UndoText = UITranslator.GetString(ProFitStringKeys.AUTOACCLIM_RESET_UNDO_ACTION)
            };

            // The transaction is opened for sideToReset, so a binaural reset records both sides'
            // changes as one undo step.
            using (_parentViewModel.EventTransactionManager.CreateEventTransactionForFittingSide(context, sideToReset))
            {
                _automaticGainAcclimationSubFeature.Reset();
                if (sideToReset == FittingSide.Binaural)
                {
                    // This is only reached when sideToReset is Binaural, which requires
                    // otherSidesFeature to be non-null.
                    otherSidesFeature.Reset();
                }
            }

            // The automatic gain acclimation modifications do not perform a ForceModelCurvesChangedEvent when updating the model. Therefore it must be done here.
            foreach (var dormerex2Side in sideToReset.GetSingleDormerex2SideIterator())
            {
                _parentViewModel.GetInstrument(dormerex2Side).ForceModelCurvesChangedEvent();
            }

            _parentViewModel.UpdateUI();
        }

        private IAutomaticGainAcclimationSubFeature GetFeatureForOtherSide()
        {
            return _parentViewModel.GetAutoAccFeatureForSide(_side.OtherSide());           
        }
        
        /// <summary>
        /// Every property above is computed on read, so this must run after any change to the
        /// feature or adjustments, or the view shows stale values and buttons. Reading the command
        /// properties here also creates them on first use.
        /// </summary>
        internal void UpdateUI()
        {
            OnPropertyChanged(nameof(AutoAccIsInSetup));
            OnPropertyChanged(nameof(AutoAccIsInProgress));
            OnPropertyChanged(nameof(AutoAccIsComplete));
            OnPropertyChanged(nameof(AutoAccState));
            OnPropertyChanged(nameof(StartLevelIsTwo));
            OnPropertyChanged(nameof(ProgressDegrees));
            OnPropertyChanged(nameof(TimeRemainingInDays));
            OnPropertyChanged(nameof(PauseResumeButtonTooltip));
            OnPropertyChanged(nameof(PauseResumeButtonLabel));
            OnPropertyChanged(nameof(IsPaused));
            OnPropertyChanged(nameof(StartingLevel1Selected));
            OnPropertyChanged(nameof(StartingLevel2Selected));
            OnPropertyChanged(nameof(IsSyncEnabled));

            // CanExecute depends on state and side inclusion that change outside the commands, so
            // every command is re-queried on each refresh.
            ToggleEnabledCommand.FireCanExecuteChanged();
            ToggleStartingLevelCommand.FireCanExecuteChanged();
            SyncWithOtherSideCommand.FireCanExecuteChanged();
            TogglePauseResumeCommand.FireCanExecuteChanged();
            ResetCommand.FireCanExecuteChanged();
        }
    }
}
