using System;
using System.Globalization;
using Zenrovio.Shared.Framework.MVVM;
using ProFit.Framework.Components;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.EventTransactions;
using PRINOZO.VirtualFitting.Features.GainAcclimation;
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.DataTracking;
using ProFitStringEnums;

namespace ProFit.Application.FittingViews.GainAcclimation
{
    /// <summary>
    /// ViewModel to handle Gain Acclimation per-side data on the GainAcclView.
    /// </summary>
    public class AutoAcclimationSingleSideViewModel : PropertyChangedViewModel
    {
        /// <summary>
        /// The parent owns the per-side features and adjustments; this view model only reads them
        /// through it and routes commands through it.
        /// </summary>
        private readonly AutoAcclimationViewModel _parentViewModel;
        private readonly FittingSide _side;
        private DelegateCommand _toggleEnabledCommand;
        private DelegateCommand _toggleStartingLevelCommand;
        private DelegateCommand _syncWithOtherSideCommand;
        private DelegateCommand _togglePauseResumeCommand;
        private DelegateCommand _resetCommand;

        public AutoAcclimationSingleSideViewModel(AutoAcclimationViewModel parentViewModel, FittingSide side)
        {
            _parentViewModel = parentViewModel;
            _side = side;
        }

        /// <summary>
        /// Retrieves the gain accel feature object for the current side from the parent view model.
        /// </summary>
        private IAutomaticGainAcclimationSubFeature Feature => _parentViewModel.GetAutoAccFeatureForSide(_side);

        #region State Properties

        /// <summary>
        /// Gets a boolean value indicating whether or not Auto Acc is currently in setup.
        /// </summary>
        public bool AutoAccIsInSetup => Feature?.State == AutomaticGainAcclimationState.Setup;

        /// <summary>
        /// Gets a boolean value indicating whether or not Auto Acc is currently in progress.
        /// </summary>
        public bool AutoAccIsInProgress => Feature?.State == AutomaticGainAcclimationState.InProgress
            || Feature?.State == AutomaticGainAcclimationState.Paused;

        /// <summary>
        /// Gets a boolean value indicating whether or not Auto Acc has been completed.
        /// </summary>
        public bool AutoAccIsComplete => Feature?.State == AutomaticGainAcclimationState.Done;

        /// <summary>
        /// Gets the string value representing the selected Auto Acc State for the current side.
        /// </summary>
        public string AutoAccState => GetTranslatedStateString(Feature?.State);

        /// <summary>
        /// Returns the translated state string for a given auto acc state
        /// </summary>
        /// <param name="state">The state to get the string for</param>
        /// <returns>The translated state string</returns>
        internal static string GetTranslatedStateString(AutomaticGainAcclimationState? state)
        {
            // A missing feature, or a state not listed here such as Disabled, yields an empty
            // string rather than a label.
            if (state != null)
            {
                switch (state)
                {
                    case AutomaticGainAcclimationState.Paused:
                        return UITranslator.GetString(ProFitStringKeys.GainAccelStatePaused);
                    case AutomaticGainAcclimationState.InProgress:
                        return UITranslator.GetString(ProFitStringKeys.GainAccelStateInProgress);
                    case AutomaticGainAcclimationState.Setup:
                        return UITranslator.GetString(ProFitStringKeys.GainAccelStateInSetup);
                    case AutomaticGainAcclimationState.Done:
                        return UITranslator.GetString(ProFitStringKeys.GainAccelStateComplete);
                }
            }
            return string.Empty;
        }

        #endregion

        #region Enable and Starting Level

        /// <summary>
        /// Gets the command to toggle the mode between when and in ready state an in use.
        /// </summary>
        public DelegateCommand ToggleEnabledCommand
        {
            get
            {
                if (_toggleEnabledCommand == null)
                {
                    _toggleEnabledCommand = new DelegateCommand(param =>
                        {
                            // The undo label describes the action about to happen, so it is read
                            // before toggling: selected means it is about to be disabled.
                            string saveString = _parentViewModel.IsEnabledAdjustment.GetAdjustment(_side).IsSelected
                                ? UITranslator.GetString(ProFitStringKeys.GainAccelDisable)
                                : UITranslator.GetString(ProFitStringKeys.GainAccelEnable);
                            FittingSide undoSide = GetUndoSide();
                            using (_parentViewModel.CreateUndoTransaction(undoSide, saveString))
                            {
                                _parentViewModel.ToggleEnabled(_side);
                            }
                        },
                        param =>
                        {
                            // Only usable when the side being edited includes this view model's
                            // ear.
                            return _parentViewModel.CurrentSide.IsSideIncluded(_side);
                        });
                }
                return _toggleEnabledCommand;
            }
        }

        /// <summary>
        /// Gets the command to toggle the starting level between I and II.
        /// </summary>
        public DelegateCommand ToggleStartingLevelCommand
        {
            get
            {
                if (_toggleStartingLevelCommand == null)
                {
                    _toggleStartingLevelCommand = new DelegateCommand(param =>
                    {
                        // undoable - set to the selected starting level
                        FittingSide undoSide = GetUndoSide();
                        // The begin and end calls are not in a try/finally, so an exception while
                        // setting the choice leaves the undo transaction open.
                        GlobalFittingData.Instance.UndoMgr.UndoTransactionBegin(null);
                        (_parentViewModel.StartingLevelAdjustment.AdjustmentForSide(_side) as Controls.General.WPF.NGIOptionAdjustmentViewModel<int>).SelectedChoice
                            = (Controls.General.WPF.NGIOptionAdjustmentChoice<int>)param;
                        GlobalFittingData.Instance.UndoMgr.UndoTransactionEnd(UITranslator.GetString(ProFitStringKeys.GainAccelAlterStartingLevel));

                        // The parent is not refreshed here, only this side's bindings.
                        UpdateUI();
                    }, param =>
                    {
                        // The comparison with true makes any missing adjustment count as not
                        // executable.
                        return _parentViewModel.StartingLevelAdjustment?.AdjustmentForSide(_side)?.IsEnabled == true;
                    });
                }
                return _toggleStartingLevelCommand;
            }
        }

        /// <summary>
        /// Returns the value of StartingLevel1Selected to indicate if starting level one (1) is selected.
        /// </summary>
        public bool StartingLevel1Selected
        {
            get { return IsStartingLevelSelected(1); }
        }

        /// <summary>
        /// Returns the value of StartingLevel2Selected to indicate if starting level two (2) is selected.
        /// </summary>
        public bool StartingLevel2Selected
        {
            get { return IsStartingLevelSelected(2); }
        }

        /// <summary>
        /// Helper method to get the value of a selected option adjustment choice at a given position.
        /// </summary>
        /// <param name="level">The position of the choice to check for being selected.</param>
        /// <returns>True if a choice at the given position is currently selected.</returns>
        private bool IsStartingLevelSelected(int level)
        {
            // This returns false when no starting-level adjustment exists for the side or it is
            // not the expected option type.
            var adjustmentViewModel = _parentViewModel.StartingLevelAdjustment?.AdjustmentForSide(_side) as Controls.General.WPF.NGIOptionAdjustmentViewModel<int>;
            if (adjustmentViewModel == null)
            {
                return false;
            }

            // Once running or done, the level is shown even if the adjustment is disabled or the
            // ear is not being edited. In setup, both of those must hold.
            return (AutoAccIsInProgress || AutoAccIsComplete || adjustmentViewModel.IsEnabled && _parentViewModel.CurrentSide.IsSideIncluded(_side)) &&
                   adjustmentViewModel.SelectedChoice.Position == level;
        }

        #endregion

        #region Progress

        /// <summary>
        /// Gets the days remaining in the auto acc process.
        /// </summary>
        public string TimeRemainingInDays
        {
            get
            {
                if (Feature != null)
                {
                    return GetDaysRemainingString(Feature.DaysRemaining);
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets a well formatted days remaining string using the given number of days.
        /// </summary>
        /// <param name="days">Number of days to display.</param>
        /// <returns>Formatted days as a string.</returns>
        private string GetDaysRemainingString(int days)
        {
            // Chooses the plural text for every count except 1, so 0 days uses the plural.
            if(days != 1)
                return string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringKeys.GainAccelDaysRemaining), days);
            return string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringKeys.GainAccelDayRemaining), days);
        }

        /// <summary>
        /// Gets a boolean value indicating whether or not the current starting level is Two (2).
        /// </summary>
        public bool StartLevelIsTwo => Feature?.StartingLevel.Position == 2;

        /// <summary>
        /// Gets the value of the inner circle gain accel progress in degrees.
        /// </summary>
        public double ProgressDegrees
        {
            get
            {
                if (Feature != null)
                {
                    // The arc spans at most a quarter circle, 90 degrees. With two levels each
                    // level gets 45 degrees and level one counts as already full. For example, 50
                    // percent at level two gives 45 + 22.5 = 67.5.
                    const double totalDegreesInCircle = 360;
                    int levels;
                    if (StartLevelIsTwo)
                        levels = 2;
                    else
                        levels = 1;
                    double degreesSegment = (totalDegreesInCircle / 4) / levels;
                    double degreesFraction = ((levels - 1) * (totalDegreesInCircle / 8)) + (Feature.PercentComplete * degreesSegment) / 100;
                    // The result is clamped to 0 through 90 degrees so percentages outside 0 to
                    // 100 cannot draw outside the quadrant.
                    return Math.Min(totalDegreesInCircle / 4, Math.Max(0, degreesFraction));
                }
                return 0;
            }
        }

        #endregion

        #region Sync With Other Side

        /// <summary>
        /// Gets the Command that will sync the Gain Accel data for the other side to this one.
        /// </summary>
        public DelegateCommand SyncWithOtherSideCommand
        {
            get
            {
                if (_syncWithOtherSideCommand == null)
                {
                    _syncWithOtherSideCommand = new DelegateCommand(param =>
                    {
                        // Events are batched on this ear's instrument so the sync shows as one
                        // change.
                        IFittingInstrument instrument = _parentViewModel.GetInstrument(_side.ToSide());
                        using (instrument.CreateEventTransaction(new EventTransactionContext(TransactionType.ChangeExperienceSettings) { UndoText = UITranslator.GetString(ProFitStringKeys.GainAccelSyncSides) }))
                        {
                            Feature.SyncWithOtherSide();
                            _parentViewModel.UpdateUI();
                        }

                        // This is raised after the transaction closes so the curves redraw from
                        // the synced data.
                        instrument.ForceModelCurvesChangedEvent();

                        TrackData.TrackAutoAccSync(true);
                    }, param =>
                    {
                        return IsSyncEnabled && _parentViewModel.CurrentSide.IsSideIncluded(_side);
                    });
                }
                return _syncWithOtherSideCommand;
            }
        }

        /// <summary>
        /// Gets a boolean value that determines if Sync is currently enabled.
        /// </summary>
        public bool IsSyncEnabled
        {
            get
            {
                if (Feature == null)
                {
                    return false;
                }

                // Sync is only offered when both ears take part, they are not both still in setup,
                // and they share the same duration choice.
                if (Feature.State == AutomaticGainAcclimationState.Disabled)
                {
                    return false;
                }

                IAutomaticGainAcclimationSubFeature otherSideFeature = _parentViewModel.GetAutoAccFeatureForSide(_side.GetOppositeSide());
                if (otherSideFeature == null)
                {
                    return false;
                }

                if (otherSideFeature.State == AutomaticGainAcclimationState.Disabled)
                {
                    return false;
                }

                if (otherSideFeature.State == AutomaticGainAcclimationState.Setup
                    && Feature.State == AutomaticGainAcclimationState.Setup)
                {
                    return false;
                }

                if (!Feature.Duration.Position.Equals(otherSideFeature.Duration.Position))
                {
                    return false;
                }

                // Even with matching durations, sync is only useful if the step timing or the
                // remaining days differ.
                bool otherSideDifferent = !Feature.IsStepTimeTheSameAsTheOtherSide(otherSideFeature);

                bool daysRemainingDifferent = Feature.DaysRemaining != otherSideFeature.DaysRemaining;

                return daysRemainingDifferent || otherSideDifferent;
            }
        }


        #endregion

        #region Pause Resume

        /// <summary>
        /// Gets the string value for the Pause/Resume Button for the current side.
        /// </summary>
        public string PauseResumeButtonLabel
        {
            get
            {
                Controls.General.WPF.IBooleanAdjustmentViewModel pauseAdjustment = _parentViewModel.IsPausedAdjustment?.GetAdjustment(_side);
                if (pauseAdjustment != null && pauseAdjustment.IsEnabled)
                {
                    return pauseAdjustment.IsSelected ? UITranslator.GetString(ProFitStringKeys.GainAccelResume) : UITranslator.GetString(ProFitStringKeys.GainAccelPause);
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets a boolean value indicating if it is currently paused.
        /// </summary>
        public bool IsPaused
        {
            get
            {
                Controls.General.WPF.IBooleanAdjustmentViewModel pauseAdjustment = _parentViewModel.IsPausedAdjustment?.GetAdjustment(_side);
                return pauseAdjustment != null && pauseAdjustment.IsEnabled && pauseAdjustment.IsSelected;
            }
        }

        /// <summary>
        /// Gets the tool tip for the Pause/Resume button based on the state of the paused state.
        /// </summary>
        public string PauseResumeButtonTooltip
        {
            get
            {
                Controls.General.WPF.IBooleanAdjustmentViewModel pauseAdjustment = _parentViewModel.IsPausedAdjustment?.GetAdjustment(_side);
                if (pauseAdjustment != null && pauseAdjustment.IsEnabled)
                {
                    return pauseAdjustment.IsSelected ? UITranslator.GetString(ProFitStringKeys.GainAccelToolTipResume) : UITranslator.GetString(ProFitStringKeys.GainAccelToolTipPause);
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the command that toggles between Pause and Resume mode for the current side.
        /// </summary>
        public DelegateCommand TogglePauseResumeCommand
        {
            get
            {
                if (_togglePauseResumeCommand == null)
                {
                    // The paused flag is read before toggling so the undo label names the action
                    // taken: it was paused, so this resumes.
                    _togglePauseResumeCommand = new DelegateCommand(param =>
                    {
                        // undoable - toggle the paused state
                        FittingSide undoSide = GetUndoSide();
                        GlobalFittingData.Instance.UndoMgr.UndoTransactionBegin(null);

                        // get the current state of the paused adjustment
                        bool pausedSelected = _parentViewModel.IsPausedAdjustment.GetAdjustment(_side).IsSelected;

                        // toggle the current state of the paused adjustment
                        _parentViewModel.IsPausedAdjustment.GetAdjustment(_side).IsSelected = !pausedSelected;

                        // decide what save string to use, then end the undoable transaction
                        string saveString = pausedSelected ? UITranslator.GetString(ProFitStringKeys.GainAccelResumeAcc) : UITranslator.GetString(ProFitStringKeys.GainAccelPauseAcc);
                        GlobalFittingData.Instance.UndoMgr.UndoTransactionEnd(saveString);

                        UpdateUI();
                    }, param =>
                    {
                        // Pause and reset both need a running program, either in progress or
                        // paused.
                        return _parentViewModel.CurrentSide.IsSideIncluded(_side) && AutoAccIsInProgress;
                    });
                }
                return _togglePauseResumeCommand;
            }
        }

        #endregion

        #region Reset

        /// <summary>
        /// Gets the Command that resets the auto acc.
        /// </summary>
        public DelegateCommand ResetCommand
        {
            get
            {
                if (_resetCommand == null)
                {
                    _resetCommand = new DelegateCommand(param =>
                    {
                        ResetAutoAcc();
                    }, param =>
                    {
                        return _parentViewModel.CurrentSide.IsSideIncluded(_side) && AutoAccIsInProgress;
                    });
                }
                return _resetCommand;
            }
        }

        /// <summary>
        /// Helper method to reset Auto Acc to its initial state for the current side.
        /// </summary>
        private void ResetAutoAcc()
        {
            var title = UITranslator.GetString(ProFitStringKeys.GainAccelConfirmResetTitle);
            var message = UITranslator.GetString(ProFitStringKeys.GainAccelconfirmReset);


            // The reset only goes ahead when the user answers Yes; any other answer or closing the
            // box does nothing.
            if (Controls.CustomMessageCore.SimpleCustomWpfMessageBox.Show(title, message,
                Shared.Framework.MVVM.MessageBoxButtons.YesNo, Controls.CustomMessageCore.CustomMessageBoxIcon.Exclamation) != Shared.Framework.MVVM.DialogResult.Yes.ToString()) return;


            FittingSide undoSide = _side;

            IAutomaticGainAcclimationSubFeature otherSideFeature = GetFeatureForOtherSide();
            // In binaural editing, a running program on the other ear is reset as well, so both
            // ears stay in step. The undo then covers both sides.
            if (otherSideFeature != null &&
               _parentViewModel.CurrentSide == FittingSide.Binaural &&
               (otherSideFeature.State == AutomaticGainAcclimationState.InProgress || otherSideFeature.State == AutomaticGainAcclimationState.Paused))
            {
                undoSide = FittingSide.Binaural;
            }

            // undoable side gain accel
            var undoString = UITranslator.GetString(ProFitStringKeys.GainAccelAutoAcclim);
            using (_parentViewModel.CreateUndoTransaction(undoSide, undoString))
            {
                // get the gain accel feature for the current side
                Feature.Reset();

                // reset the other side if binaural
                if (undoSide == FittingSide.Binaural)
                {
                    // This cannot be null here, because Binaural is only chosen after the null
                    // check above.
                    otherSideFeature.Reset();
                }
            }

            // notify the instruments that the model curves have changed
            foreach ( Side side in undoSide.GetSingleDormerex2SideIterator() )
            {
                // Every ear that was reset gets its curve-changed event raised after the undo
                // transaction closes.
                _parentViewModel.GetInstrument(side).ForceModelCurvesChangedEvent();
            }

            _parentViewModel.UpdateUI();
        }

        /// <summary>
        /// Retrieves the Gain accel feature object for the opposite side of the site from the parent view model.
        /// </summary>
        private IAutomaticGainAcclimationSubFeature GetFeatureForOtherSide()
        {
            return _parentViewModel.GetAutoAccFeatureForSide(_side.OtherSide());
        }

        /// <summary>
        /// Update This ViewModel
        /// </summary>
        internal void UpdateUI()
        {
            // These names must match the property names exactly; any new state-dependent property
            // must also be added here or its binding will go stale.
            OnPropertyChanged("AutoAccIsInSetup");
            OnPropertyChanged("AutoAccIsInProgress");
            OnPropertyChanged("AutoAccIsComplete");
            OnPropertyChanged("AutoAccState");
            OnPropertyChanged("StartLevelIsTwo");
            OnPropertyChanged("ProgressDegrees");
            OnPropertyChanged("TimeRemainingInDays");
            OnPropertyChanged("PauseResumeButtonTooltip");
            OnPropertyChanged("PauseResumeButtonLabel");
            OnPropertyChanged("IsPaused");
            OnPropertyChanged("StartingLevel1Selected");
            OnPropertyChanged("StartingLevel2Selected");
            OnPropertyChanged("IsSyncEnabled");
            // The command getters create commands lazily, so this also creates any command not
            // bound yet.
            ToggleEnabledCommand.FireCanExecuteChanged();
            ToggleStartingLevelCommand.FireCanExecuteChanged();
            SyncWithOtherSideCommand.FireCanExecuteChanged();
            TogglePauseResumeCommand.FireCanExecuteChanged();
            ResetCommand.FireCanExecuteChanged();
        }

        /// <summary>
        /// Helper method to determine the undo side for the current transaction
        /// </summary>
        /// <returns>The side the undo transaction applies to.</returns>
        private FittingSide GetUndoSide()
        {
            FittingSide undoSide = _side;
            // When the edited side includes this ear, the undo is recorded for the whole edited
            // side, for example Binaural, not just this ear.
            if (_parentViewModel.CurrentSide.IsSideIncluded(_side))
            {
                undoSide = _parentViewModel.CurrentSide;
            }
            return undoSide;
        }

        #endregion

    }
}
