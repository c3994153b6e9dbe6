using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Application.FittingViews.FittingGraphs;
using ProFit.Application.MVC;
using ProFit.Controls.General.WPF;
using ProFit.Controls.CustomMessageCore;
using ProFit.Framework.Components;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFit.Framework.Preferences.UserPreferences;
using ProFit.Resources.GlobalResources;
using Shared.Framework.MVVM;
using Zenrovio.Shared.Controls.WPF;
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Input;

namespace ProFit.Application.FittingViews.AutoRealEar
{
    #region Auto-Real-Ear\ExportAll\DependentResources\ViewModels\AutoRealEarViewModel.cs

    /// <summary>
    /// The primary <see cref="IWizardStepViewModel"/> for the Auto Real Ear wizard.
    /// </summary>
    public partial class AutoRealEarViewModel : AdjustmentFittingViewModel
    {
        #region Input levels popup control

        /// <summary>
        /// Backs the open state of the input-level popup; the view opens and closes it by toggling
        /// through ShowInputLevelsCommand.
        /// </summary>
        public bool ShowInputLevelsPopup
        {
            get { return _showInputLevelsPopup; }
            set
            {
                SetProperty(ref _showInputLevelsPopup, value, nameof(ShowInputLevelsPopup));
            }
        }

        public DelegateCommand ShowInputLevelsCommand
        {
            get
            {
                // The command is created on first access and cached, and every execution flips the
                // popup flag, so one button both opens and closes the popup.
                return _showInputLevelsPopupCommand ?? (_showInputLevelsPopupCommand = new DelegateCommand(obj =>
                {
                   ShowInputLevelsPopup = !ShowInputLevelsPopup;
                }));
            }
        }

        public string InputLevelsSelections
        {
            get
            {
                // Uses the gated getters, so a level that is checked but hidden or has a zero
                // target level counts as unselected here and falls through to the generic label.
                if (MeasureSoft || MeasureMedium || MeasureLoud)
                {
                    // Joins the content text of the enabled levels in soft, medium, loud order,
                    // one per line; the Where drops the nulls of unselected levels. Example: soft
                    // at 55 and loud at 80 enabled gives "55 <unit>", a line break, then "80
                    // <unit>".
                    return string.Join(Environment.NewLine, new[]
                    {
                        MeasureSoft ? MeasureSoftContent : null,
                        MeasureMedium ? MeasureMediumContent : null,
                        MeasureLoud ? MeasureLoudContent : null,
                    }.Where(s => !string.IsNullOrWhiteSpace(s)));
                }
                // When no level is selected, the translated generic input-levels caption is shown
                // instead of an empty string.
                return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.FittingTargetInputLevels_InputLevels);
            }
        }

        /// <summary>
        /// Determines if the soft target should be displayed.
        /// </summary>
        public bool MeasureSoft
        {
            // The effective value needs all three conditions: the stored flag, a positive soft
            // level in the target preferences, and a positive current soft target level. If either
            // level is 0, the getter returns false even right after the setter stored true.
            get { return _measureSoft && IsSoftVisible && TargetLevelSoft > 0; }
            set
            {
                // SetProperty returns true only when the stored flag changed, so the summary text,
                // the manual-adjust start command and the curve visibility of each fitting graph
                // refresh only then.
                if (SetProperty(ref _measureSoft, value, nameof(MeasureSoft)))
                {
                    OnPropertyChanged(nameof(InputLevelsSelections));
                    _startManualAdjustMeasurementCommand?.FireCanExecuteChanged();
                    FittingGraphViewModels.ForEach(SetResponseAndTargetCurveVisibility);                    

                    // The choice is written as a pending preference only while the wizard is in
                    // the aided step, and the raw stored flag is written, not the gated getter
                    // value.
                    if (State == AidedStep)
                    {
                        UserPreferencesManagerProxy.Manager.SetPendingBoolPreference(UserPreference.AutoREMIncludeSoftInputLevel, _measureSoft);
                    }
                }
            }
        }

        /// <summary>
        /// Formats the level with the invariant culture followed by the translated SPL unit, e.g.
        /// 55 becomes "55 " plus the unit text.
        /// </summary>
        public string MeasureSoftContent => TargetLevelSoft.ToString(CultureInfo.InvariantCulture) + " " + UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.FittingParameter_SPLUnit);

        /// <summary>
        /// Soft measurement is offered only when the target-tab preferences define a soft level
        /// above 0.
        /// </summary>
        public bool IsSoftVisible => _targetTabUserPreferencesFacade.TargetLevelSoft > 0;

        /// <summary>
        /// Resolves the soft level from the selected tool's input-level table when the tool and its
        /// table exist. Otherwise it reads the soft input level of the first instrument on the
        /// current side once and caches it in _targetLevelSoft; this getter never clears that
        /// cache.
        /// </summary>
        private int TargetLevelSoft
        {
            get
            {
                if (_selectedTool != null && _selectedTool.InputLevels != null) 
                {
                        return _selectedTool.InputLevels[InputLevelCategory.Soft];
                }
                if (_targetLevelSoft == null)
                {
                    _targetLevelSoft = Instruments[CurrentSide.GetSingleSideIterator().First()].ModelAndTargetParameters.SoftInputLevel;
                }
                return _targetLevelSoft.Value;
            }
        }

        /// <summary>
        /// determines if the medium target should be displayed.
        /// </summary>
        public bool MeasureMedium
        {
            // Unlike soft and loud, medium has no visibility or level gate, and its setter updates
            // neither the graphs nor any preference.
            get { return _measureMedium; }
            set
            {
                if (SetProperty(ref _measureMedium, value, nameof(MeasureMedium)))
                {
                    OnPropertyChanged(nameof(InputLevelsSelections));
                    _startManualAdjustMeasurementCommand?.FireCanExecuteChanged();
                }
            }
        }

        public string MeasureMediumContent => TargetLevelMedium.ToString(CultureInfo.InvariantCulture) + " " + UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.FittingParameter_SPLUnit);

        /// <summary>
        /// Same resolution as the soft level, except the instrument fallback is the average input
        /// level, cached in _targetLevelMedium.
        /// </summary>
        private int TargetLevelMedium
        {
            get
            {
                if (_selectedTool != null && _selectedTool.InputLevels != null)
                {
                    return _selectedTool.InputLevels[InputLevelCategory.Medium];
                }
                if (_targetLevelMedium == null)
                {
                    _targetLevelMedium = Instruments[CurrentSide.GetSingleSideIterator().First()].ModelAndTargetParameters.AverageInputLevel;
                }

                return _targetLevelMedium.Value;
            }
        }

        /// <summary>
        /// Determines if the loud target should be displayed.
        /// </summary>
        public bool MeasureLoud
        {
            // Same gating as MeasureSoft: stored flag, a positive loud level in the preferences,
            // and a positive current loud target level.
            get { return _measureLoud && IsLoudVisible && TargetLevelLoud > 0; }
            set
            {
                // On a real change, refreshes the summary, the manual-adjust start command and
                // each graph's curves, and in the aided step stores the raw flag as a pending
                // preference.
                if (SetProperty(ref _measureLoud, value, nameof(MeasureLoud)))
                {
                    OnPropertyChanged(nameof(InputLevelsSelections));
                    _startManualAdjustMeasurementCommand?.FireCanExecuteChanged();
                    FittingGraphViewModels.ForEach(SetResponseAndTargetCurveVisibility);                    

                    if (State == AidedStep)
                    {
                        UserPreferencesManagerProxy.Manager.SetPendingBoolPreference(UserPreference.AutoREMIncludeLoudInputLevel, _measureLoud);
                    }
                }
            }
        }

        public string MeasureLoudContent => TargetLevelLoud.ToString(CultureInfo.InvariantCulture) + " " + UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.FittingParameter_SPLUnit);

        public bool IsLoudVisible => _targetTabUserPreferencesFacade.TargetLevelLoud > 0;

        /// <summary>
        /// Same resolution as the soft level: the tool's Loud entry first, else the instrument loud
        /// input level read once and cached in _targetLevelLoud.
        /// </summary>
        private int TargetLevelLoud
        {
            get
            {
                if (_selectedTool != null && _selectedTool.InputLevels != null)
                {
                    return _selectedTool.InputLevels[InputLevelCategory.Loud];
                }
                if (_targetLevelLoud == null)
                {
                    _targetLevelLoud = Instruments[CurrentSide.GetSingleSideIterator().First()].ModelAndTargetParameters.LoudInputLevel;
                }

                return _targetLevelLoud.Value;
            }
        }

        /// <summary>
        /// Label and level pairs for the MPO sweep choice, exposed as stored.
        /// </summary>
        public IEnumerable<Tuple<string, int>> MPOSweepLevels => _mpoSweepLevels;

        public int SelectedMPOSweepLevel
        {
            // Reads -1 whenever the MPO-sweep UI feature is unsupported, whatever value was
            // stored; the setter still stores and persists what it is given.
            get => UIConfigurationManager.SupportsUIConfigurationFeature(UIConfigurationFeature.RemMpoSweep) ? (_selectedMPOSweepLevel) : -1;
            set
            {
                if (SetProperty(ref _selectedMPOSweepLevel, value, nameof(SelectedMPOSweepLevel)))
                {
                    _startManualAdjustMeasurementCommand?.FireCanExecuteChanged();
                    FittingGraphViewModels.ForEach(SetResponseAndTargetCurveVisibility);

                    if (State == AidedStep)
                    {
                        // In the aided step the new sweep level is kept as a pending int
                        // preference, mirroring the soft and loud flags.
                        UserPreferencesManagerProxy.Manager.SetPendingIntPreference(UserPreference.AutoREMMPOSweepLevel, value);
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// The currently selected toold status.
        /// </summary>
        public string SetupStatus
        {
            // A non-null step-wide override hides the setup-specific text.
            get { return _stepStatusOverride ?? _setupStatus; }
            set
            {
                // Off the UI thread, the assignment and the change notification are queued
                // together and the setter returns at once, so a read right after can still see the
                // old text. This setter notifies even when the value is unchanged.
                if (_beginInvoke.InvokeRequired)
                {
                    _beginInvoke.BeginInvoke(new Action(() =>
                    {
                        _setupStatus = value;
                        OnPropertyChanged(nameof(SetupStatus));
                    }));
                    return;
                }
                _setupStatus = value;
                OnPropertyChanged(nameof(SetupStatus));
            }
        }

        /// <summary>
        /// Indicates the success of tool launch execution.
        /// </summary>
        public bool SetupSuccessful
        {
            // A step-wide success override, when it has a value, replaces the stored setup result.
            get { return _stepSuccessfulOverride ?? _setupSuccessful; }
            set { SetProperty(ref _setupSuccessful, value, nameof(SetupSuccessful)); }
        }

        /// <summary>
        /// Contains the right probe tube calibration points from the most recent measurement.
        /// </summary>
        public SortedList<int, double> RightProbeTubeCalibrationPoints
        {
            get { return _rightProbeTubeCalibrationPoints; }
            set { SetProperty(ref _rightProbeTubeCalibrationPoints, value, nameof(RightProbeTubeCalibrationPoints)); }
        }

        /// <summary>
        /// Contains the left probe tube calibration points from the most recent measurement.
        /// </summary>
        public SortedList<int, double> LeftProbeTubeCalibrationPoints
        {
            get { return _leftProbeTubeCalibrationPoints; }
            set { SetProperty(ref _leftProbeTubeCalibrationPoints, value, nameof(LeftProbeTubeCalibrationPoints)); }
        }

        /// <summary>
        /// Indicates if probe tube calibration is currently being run.
        /// </summary>
        public bool IsProbeTubeCalibrationRunning
        {
            get { return _isProbeTubeCalibrationRunning; }
            set
            {
                // Calibration start and stop, Next and Cancel all read this flag, so their
                // enablement is re-evaluated when it flips.
                if (SetProperty(ref _isProbeTubeCalibrationRunning, value, nameof(IsProbeTubeCalibrationRunning)))
                {
                    _startCalibrationCommand?.FireCanExecuteChanged();
                    _stopCalibrationCommand?.FireCanExecuteChanged();
                    _nextCommand?.FireCanExecuteChanged();
                    _cancelCommand?.FireCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Indicates if probe tube calibration has a warning associated with it.
        /// </summary>
        public bool ProbeTubeCalibrationHasWarning
        {
            // With an override present, the warning is its negation: an override of false reports
            // a warning and true reports none. Without one, the stored flag is returned.
            get { return !_stepSuccessfulOverride.HasValue ? _probeTubeCalibrationHasWarning : !_stepSuccessfulOverride.GetValueOrDefault(); }
            set { SetProperty(ref _probeTubeCalibrationHasWarning, value, nameof(ProbeTubeCalibrationHasWarning)); }
        }

        /// <summary>
        /// Indicates if probe tube calibration was successful.
        /// </summary>
        public bool? ProbeTubeCalibrationSuccessful
        {
            get { return _probeTubeCalibrationSuccessful; }
            set
            {
                // Next depends on the calibration result, so it is re-evaluated on each real
                // change, including a change to or from null.
                if (SetProperty(ref _probeTubeCalibrationSuccessful, value, nameof(ProbeTubeCalibrationSuccessful)))
                {
                    _nextCommand?.FireCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// The currently calibration status.
        /// </summary>
        public string CalibrationStatus
        {
            // Same override-first read and thread-marshalled write as SetupStatus.
            get { return _stepStatusOverride ?? _calibrationStatus; }
            set
            {
                if (_beginInvoke.InvokeRequired)
                {
                    _beginInvoke.BeginInvoke(new Action(() =>
                    {
                        _calibrationStatus = value;
                        OnPropertyChanged(nameof(CalibrationStatus));
                    }));
                    return;
                }
                _calibrationStatus = value;
                OnPropertyChanged(nameof(CalibrationStatus));
            }
        }

        /// <summary>
        /// Right unaided measurement points.
        /// </summary>
        public SortedList<int, double> RightUnaidedPoints
        {
            get { return _rightUnaidedPoints; }
            set { SetProperty(ref _rightUnaidedPoints, value, nameof(RightUnaidedPoints)); }
        }

        /// <summary>
        /// Left unaided measurement points.
        /// </summary>
        public SortedList<int, double> LeftUnaidedPoints
        {
            get { return _leftUnaidedPoints; }
            set { SetProperty(ref _leftUnaidedPoints, value, nameof(LeftUnaidedPoints)); }
        }

        /// <summary>
        /// The RE-UG values from the average spectrum from the aided measurements.
        /// </summary>
        public SortedList<int, double> RightAverageREUGPoints
        {
            get { return _rightAverageREUGPoints; }
            set { SetProperty(ref _rightAverageREUGPoints, value, nameof(RightAverageREUGPoints)); }
        }

        /// <summary>
        /// The RE-UG values from the average spectrum from the aided measurements.
        /// </summary>
        public SortedList<int, double> LeftAverageREUGPoints
        {
            get { return _leftAverageREUGPoints; }
            set { SetProperty(ref _leftAverageREUGPoints, value, nameof(LeftAverageREUGPoints)); }
        }

        /// <summary>
        /// Indicates if unaided measurement are currently being run.
        /// </summary>
        public bool IsUnaidedMeasurementRunning
        {
            get { return _isUnaidedMeasurementRunning; }
            set
            {
                // Unaided start and stop, Next and Cancel depend on this flag and are refreshed
                // when it changes.
                if (SetProperty(ref _isUnaidedMeasurementRunning, value, nameof(IsUnaidedMeasurementRunning)))
                {
                    _startUnaidedMeasurementCommand?.FireCanExecuteChanged();
                    _stopUnaidedMeasurementCommand?.FireCanExecuteChanged();
                    _nextCommand?.FireCanExecuteChanged();
                    _cancelCommand?.FireCanExecuteChanged();
                }
            }
        }

        public bool? UnaidedMeasurementSuccessful
        {
            // The override wins when present; otherwise null means no unaided result yet.
            get { return _stepSuccessfulOverride ?? _unaidedMeasurementSuccessful; }
            set
            {
                if (SetProperty(ref _unaidedMeasurementSuccessful, value, nameof(UnaidedMeasurementSuccessful)))
                {
                    _nextCommand?.FireCanExecuteChanged();
                }
            }
        }

        public string UnaidedStatus
        {
            // Same override-first read and thread-marshalled write as SetupStatus.
            get { return _stepStatusOverride ?? _unaidedStatus; }
            set
            {
                if (_beginInvoke.InvokeRequired)
                {
                    _beginInvoke.BeginInvoke(new Action(() =>
                    {
                        _unaidedStatus = value;
                        OnPropertyChanged(nameof(UnaidedStatus));
                    }));
                    return;
                }
                _unaidedStatus = value;
                OnPropertyChanged(nameof(UnaidedStatus));
            }
        }

        /// <summary>
        /// Passes straight through to the right instrument of the view model context, with no null
        /// check.
        /// </summary>
        public MuteSideManager RightMuteSideManager
        {
            get { return ViewModelContext.RightInstrument.MuteSideManager; }
        }

        public MuteSideManager LeftMuteSideManager
        {
            // Passes straight through to the left instrument of the view model context, with no
            // null check.
            get { return ViewModelContext.LeftInstrument.MuteSideManager; }
        }

        public bool IsAidedMeasurementRunning
        {
            get
            {
                return _isAidedMeasurementRunning;
            }
            set
            {
                // The aided run gates more commands than the other stages: besides its own start
                // and stop, the manual-adjust pair, Next, Cancel, target match and OK are
                // re-evaluated.
                if (SetProperty(ref _isAidedMeasurementRunning, value, nameof(IsAidedMeasurementRunning)))
                {
                    _startAidedMeasurementCommand?.FireCanExecuteChanged();
                    _stopAidedMeasurementCommand?.FireCanExecuteChanged();
                    _startManualAdjustMeasurementCommand?.FireCanExecuteChanged();
                    _stopManualAdjustMeasurementCommand?.FireCanExecuteChanged();
                    _nextCommand?.FireCanExecuteChanged();
                    _cancelCommand?.FireCanExecuteChanged();
                    _targetMatchCommand?.FireCanExecuteChanged();
                    _okCommand?.FireCanExecuteChanged();
                }
            }
        }

        public bool? AidedMeasurementSuccessful
        {
            // The override wins when present; otherwise null means no aided result yet.
            get { return _stepSuccessfulOverride ?? _aidedMeasurementSuccessful; }
            set
            {
                if (SetProperty(ref _aidedMeasurementSuccessful, value, nameof(AidedMeasurementSuccessful)))
                {
                    _nextCommand?.FireCanExecuteChanged();
                }
            }
        }

        public string AidedStatus
        {
            // Same override-first read and thread-marshalled write as SetupStatus.
            get { return _stepStatusOverride ?? _aidedStatus; }
            set
            {
                if (_beginInvoke.InvokeRequired)
                {
                    _beginInvoke.BeginInvoke(new Action(() =>
                    {
                        _aidedStatus = value;
                        OnPropertyChanged(nameof(AidedStatus));
                    }));
                    return;
                }
                _aidedStatus = value;
                OnPropertyChanged(nameof(AidedStatus));
            }
        }

        public bool HasCriticalError
        {
            get
            {
                return _hasCriticalError;
            }
            set
            {
                // Compares by hand and calls no OnPropertyChanged, so only the measurement start
                // and stop commands, Next and Cancel learn of the change; target match and OK are
                // not refreshed here.
                if (_hasCriticalError != value)
                {
                    _hasCriticalError = value;
                    _startCalibrationCommand?.FireCanExecuteChanged();
                    _stopCalibrationCommand?.FireCanExecuteChanged();
                    _startUnaidedMeasurementCommand?.FireCanExecuteChanged();
                    _stopUnaidedMeasurementCommand?.FireCanExecuteChanged();
                    _startAidedMeasurementCommand?.FireCanExecuteChanged();
                    _stopAidedMeasurementCommand?.FireCanExecuteChanged();
                    _startManualAdjustMeasurementCommand?.FireCanExecuteChanged();
                    _stopManualAdjustMeasurementCommand?.FireCanExecuteChanged();
                  
                    _nextCommand?.FireCanExecuteChanged();
                    
                    _cancelCommand?.FireCanExecuteChanged();
                }
            }
        }


        /// <summary>
        /// Indicates the success of a manual adjust measurement operation.
        /// </summary>
        public bool? ManualAdjustMeasurementSuccessful
        {
            // The override wins when present.
            get { return _stepSuccessfulOverride ?? _manualAdjustMeasurementSuccessful; }
            set
            {
                if (SetProperty(ref _manualAdjustMeasurementSuccessful, value, nameof(ManualAdjustMeasurementSuccessful)))
                {
                    // Both Next and OK depend on the manual-adjust result.
                    _nextCommand?.FireCanExecuteChanged();
                    _okCommand?.FireCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Indicates any manual adjustment have occurred.
        /// </summary>
        public bool AnyManualAdjustments
        {
            get { return _anyManualAdjustments; }
            set
            {
                // Next and the manual-adjust start command both read whether adjustments were
                // made.
                if (SetProperty(ref _anyManualAdjustments, value, nameof(AnyManualAdjustments)))
                {
                    _nextCommand?.FireCanExecuteChanged();
                    _startManualAdjustMeasurementCommand?.FireCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// The manual adjust mode status.
        /// </summary>
        public string ManualAdjustStatus
        {
            // Same override-first read and thread-marshalled write as SetupStatus.
            get { return _stepStatusOverride ?? _manualAdjustStatusStatus; }
            set
            {
                if (_beginInvoke.InvokeRequired)
                {
                    _beginInvoke.BeginInvoke(new Action(() =>
                    {
                        _manualAdjustStatusStatus = value;
                        OnPropertyChanged(nameof(ManualAdjustStatus));
                    }));
                    return;
                }
                _manualAdjustStatusStatus = value;
                OnPropertyChanged(nameof(ManualAdjustStatus));
            }
        }

        /// <summary>
        /// Plain auto-properties: assigning new watermark arrays raises no change notification.
        /// </summary>
        public string[] RightWatermarks { get; set; }

        public string[] LeftWatermarks { get; set; }

        public bool ContinueWithExistingData
        {
            get { return _continueWithExistingData; }
            set
            {
                // ShowAutoAcclimatizationWarning is derived from this flag, so it is re-announced
                // on each change.
                if (SetProperty(ref _continueWithExistingData, value, nameof(ContinueWithExistingData)))
                {
                    OnPropertyChanged(nameof(ShowAutoAcclimatizationWarning));
                }
            }
        }

        public BinauralTimestampViewModel MeasurementTimestampViewModel
        {
            get { return _measurementTimestampViewModel; }
            set { SetProperty(ref _measurementTimestampViewModel, value, nameof(MeasurementTimestampViewModel)); }
        }

        public AutoRealEarFineTuningTablesViewModel CurrentFineTuningTablesViewModel
        {
            get { return _currentFineTuningTablesViewModel; }
            set
            {
                if (SetProperty(ref _currentFineTuningTablesViewModel, value, nameof(CurrentFineTuningTablesViewModel)))
                {
                    // Swapping the fine-tuning tables view model changes which response and target
                    // curves each graph shows.
                    FittingGraphViewModels.ForEach(SetResponseAndTargetCurveVisibility);
                }
            }
        }


        /// <summary>
        /// command to scan all tool plugins.
        /// </summary>
        public ICommand ScanToolsCommand
        {
            get
            {
                // Created once and cached; CanExecuteScanTools is re-queried when the command is
                // told to refresh.
                return _scanToolsCommand ?? (_scanToolsCommand = new DelegateCommand(ExecuteScanTools, CanExecuteScanTools));
            }
        }

        private bool CanExecuteScanTools(object o)
        {
            // Scanning is allowed only while no scan is running, no tool has been launched yet,
            // and scanning is enabled.
            return !IsScanningTools && !HasToolBeenLaunched && IsScanningToolsEnabled;
        }

        private void ExecuteScanTools(object o)
        {
            AutoRealEarHelper.LogMessage("Scan tools button clicked.");

            ScanTools();
        }

        /// <summary>
        /// command to stop scanning for tools
        /// </summary>
        public ICommand StopScanToolsCommand
        {
            get
            {
                return _stopScanToolsCommand ?? (_stopScanToolsCommand = new DelegateCommand(ExecuteStopScanTools, CanExecuteStopScanTools));
            }
        }

        private bool CanExecuteStopScanTools(object o)
        {
            // Stopping makes sense only during a scan.
            return IsScanningTools;
        }

        private void ExecuteStopScanTools(object o)
        {
            AutoRealEarHelper.LogMessage("Stop button clicked.");

            StopScanTools();
        }


        /// <summary>
        /// command to launch the selected tool.
        /// </summary>
        public ICommand LaunchToolCommand
        {
            get
            {
                return _launchToolCommand ?? (_launchToolCommand = new DelegateCommand(ExecuteLaunchTool, CanExecuteLaunchTool));
            }
        }

        private bool CanExecuteLaunchTool(object o)
        {
            // Launch needs a selected tool that has not been launched, has no initialization
            // problem, and valid instrument states for the current side.
            return SelectedTool != null
                   && !HasToolBeenLaunched
                   && !ToolHasInitializationProblem
                   && IsInstrumentStateValid(CurrentSide);
        }

        private void ExecuteLaunchTool(object o)
        {
            AutoRealEarHelper.LogMessage("Launch button clicked.");

            // Collects the sides that still have active measured real-ear data from an earlier
            // measurement.
            var sidesStatus = FittingSide.None;

            foreach (var side in CurrentSide.GetSingleDormerex2SideIterator())
            {
                // A side whose measurement data manager is null counts as inactive.
                if (GetInstrument(side).AutoRealEarMeasurementDataManager?.IsMeasuredRealEarActive ?? false)
                {
                    sidesStatus = sidesStatus.AddSide(side);
                }
            }

            // Only check the existing measurements when a side is currently active in MyRealEar from a previous successful measurement.
            if (sidesStatus != FittingSide.None && !ContinueWithExistingData)
            {
                // If both sides are active or the step does not support both sides, the generic
                // text is used; otherwise the monaural text is filled with the Left or Right
                // keyword. Example: binaural support with only the left side active gives the
                // monaural text naming Left.
                var howUserCanContinueMessage = sidesStatus == FittingSide.Binaural || SupportedSide != FittingSide.Binaural
                   ? UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.AutoRealEarTool_BinauralREMExistsCanContinue)
                   : string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.AutoRealEarTool_MonauralREMExistsCanContinue),
                       sidesStatus == FittingSide.Left
                           ? UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.FittingTabHeader_Keyword_Left)
                           : UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.FittingTabHeader_Keyword_Right));

                var boxedMessage =  howUserCanContinueMessage + Environment.NewLine + Environment.NewLine + UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.AutoRealEarTool_ContinueAnywayQuestion);


                // The question is skipped when ContinueWithExistingData is set. Answering No
                // leaves every field untouched and aborts the launch.
                if (SimpleCustomWpfMessageBox.Show(boxedMessage, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.AutoRealEarTool_ContinueTitle),
                        MessageBoxButtons.YesNo, CustomMessageBoxIcon.Question, "", null) == CustomMessageBoxResult.No)
                {
                    return;
                }
            }

            // The launched tool's model name is recorded as the module in the wizard data.
            RealEarMeasurementWizardData.Module = SelectedTool.ModelName;

            SetupSuccessful = true;

            // The previous tool's events are detached before _remTool is replaced, so the old tool
            // no longer reaches this view model.
            if (_remTool != null)
            {
                DetachToolEvents();
            }

            // Clears the error of any earlier tool so it is not reported against this launch.
            _lastToolError = null;

            AutoRealEarHelper.LogMessage("AutoRealEarViewModel.ExecuteLaunchTool: Launching the measurement tool: " + SelectedTool.DisplayName);

            // Order matters: operations are initialized before events are attached, and the launch
            // operation is reset and only then started, so events raised while starting are
            // already handled.
            _remTool = SelectedTool;
            _remTool.InitializeOperations();
            AttachToolEvents();
            _remTool.LaunchOperation.Reset();

            SetupStatus = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.AutoRealEarTool_LaunchingTool);
            // A launch that can be stopped gets the Busy cursor; one that cannot gets the Wait
            // cursor.
            Zenrovio.Shared.Controls.WPF.ApplicationCursorManager.SetCursor(_remTool.LaunchOperation.CanStop
                                                            ? Zenrovio.Shared.Controls.WPF.CursorType.Busy
                                                            : Zenrovio.Shared.Controls.WPF.CursorType.Wait);
            _remTool.LaunchOperation.Start();
            // Scan and Launch both check this flag in their CanExecute, so after this they stay
            // disabled; the target-match side is pinned to the side just launched.
            HasToolBeenLaunched = true;
            REMTargetMatchSide = CurrentSide;

            //Immediately store the original states so they can be restored if the entire session is canceled
            if (_autoRealEarHearingAidStateScope == null)
            {
                _autoRealEarHearingAidStateScope = AutoRealEarHearingAidStateScope.Create(AppController.Instance.SessionController.FittingController.Model);
            }
        }

        /// <summary>
        /// Hands a tool the current side, the instruments seen from the supported side, the three
        /// target levels, a null argument and the current stimulus. The levels come from the
        /// selected tool's table when it has one, not from the tool passed in, and otherwise from
        /// the instruments.
        /// </summary>
        private void InitializeToolParameters(RemTool tool)
        {
            if (tool != null)
            {
                tool.InitializeParameters(CurrentSide, Instruments.ViewFrom(SupportedSide), TargetLevelSoft, TargetLevelMedium, TargetLevelLoud, null, ToolStimulus);
                // The stimulus is read back after initialization, so the tool's choice becomes the
                // current stimulus.
                ToolStimulus = tool.Stimulus;
            }

            // These notifications run even for a null tool, so the problem text, the stimuli list
            // and the Launch enablement always reflect the current tool.
            OnPropertyChanged(nameof(ToolHasInitializationProblem));
            OnPropertyChanged(nameof(ToolInitializationProblem));
            OnPropertyChanged(nameof(ToolSupportedStimuli));
            _launchToolCommand?.FireCanExecuteChanged();

            // Re-announces the levels, their content strings and the summary, since each is
            // computed on read from the selected tool.
            OnPropertyChanged(nameof(TargetLevelSoft));
            OnPropertyChanged(nameof(TargetLevelMedium));
            OnPropertyChanged(nameof(TargetLevelLoud));

            OnPropertyChanged(nameof(MeasureSoftContent));
            OnPropertyChanged(nameof(MeasureMediumContent));
            OnPropertyChanged(nameof(MeasureLoudContent));
            OnPropertyChanged(nameof(InputLevelsSelections));
        }
    }

    #endregion
}
