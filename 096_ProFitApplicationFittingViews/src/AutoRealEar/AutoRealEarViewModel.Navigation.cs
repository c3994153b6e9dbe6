/*
 * Moves the real-ear measurement wizard between its steps and handles its buttons. Each NavigateTo
 * method sets State, and all but Finish run under a wait cursor that the using block restores.
 * Unaided passes straight on to Aided when the tool cannot measure unaided gain. With
 * AlwaysEnableNextButton, entering a later step marks the earlier measurement successful. One-shot
 * flags keep the calibration and unaided setup from running twice, and ContinueWithExistingData,
 * set by New Measurement or Adjust, decides whether old data is cleared.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.Managers;
using ProFit.Application.FittingLogicCore.Managers.AutoRealEar;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Application.FittingViews.AutoRealEar.Gallavia;
using ProFit.Application.FittingViews.AutoRealEar.IMC;
using ProFit.Application.FittingViews.FittingGraphs;
using ProFit.Controls.CustomMessageCore;
using ProFit.Framework.Components;
using ProFit.Framework.Configuration;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFit.Framework.Utils;
using ProFit.OfficeSystem;
using Zenrovio.Shared.Controls.WPF;
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using MessageBoxButtons = Shared.Framework.MVVM.MessageBoxButtons;

namespace ProFit.Application.FittingViews.AutoRealEar;

public partial class AutoRealEarViewModel : AdjustmentFittingViewModel
{
    /// <summary>
    /// Registers tool providers for this visit, then scans. IMC is added only when the office
    /// system supports auto real ear, and Gallavia only when scanning is enabled.
    /// </summary>
    private void NavigateToSetup()
    {
        using (ApplicationCursorManager.SetDisposableCursor(CursorType.Wait))
        {
            AutoRealEarHelper.LogMessage("Navigate to Setup step executed.");

            State = SetupStep;

            // Only an explicit true turns on the debug measurement tools.
            var showDebugMeasurementTool = AppConfigSettings.GetAppSettingBool("AllowAllMeasurementTools") == true;

            if (OfficeSystemManager.CurrentRoot.SupportsAutoRealEar)
            {
                _toolProviders.Add(item: new IMCRemToolProvider(showDebugMeasurementTool));
            }

            // Example: with the preference on, every instrument simulated and debug tools off,
            // this is false and no Gallavia provider is added. A single live instrument or the
            // debug setting turns it on.
            IsScanningToolsEnabled = new AutoRealEarAccessUserPreferencesFacade().ScanNetworkForVerifits && (Instruments.Any(fi => fi.Source == FittingInstrumentSource.Live) || showDebugMeasurementTool);

            if (IsScanningToolsEnabled)
            {
                _toolProviders.Add(item: new GallaviaRemToolProvider(showDebugMeasurementTool));
            }

            // Scanning comes after registration, so both providers added above are in place; the
            // average REUG curves are refreshed afterwards.
            ScanTools();
            RefreshAverageREUGCurves();
        }
    }

    /// <summary>
    /// On the first visit only, this clears active real-ear data unless old data is kept and resets
    /// the targets and data manager. It then moves ahead when a verification-only tool already has
    /// a successful probe tube calibration.
    /// </summary>
    private void NavigateToCalibration()
    {
        using (ApplicationCursorManager.SetDisposableCursor(CursorType.Wait))
        {
            AutoRealEarHelper.LogMessage("Navigate to Calibration step executed.");

            State = CalibrationStep;

            // The flag is set before the work below, so later visits neither clear nor
            // reinitialize again.
            if (!HavePreviouslyNavigatedToCalibrationStep)
            {
                HavePreviouslyNavigatedToCalibrationStep = true;

                // Old data is cleared only when measurements go to the aids and the wizard is not
                // continuing with existing data, as after New Measurement.
                if (ApplyMeasurementsToAids && !ContinueWithExistingData)
                {
                    foreach (var side in new SideHelper(CurrentSide).SingleDormerex2SideIterator)
                    {
                        var manager = GetInstrument(side).AutoRealEarMeasurementDataManager;

                        // A side without a data manager is skipped.
                        if (manager != null)
                        {
                            if (manager.IsMeasuredRealEarActive)
                            {
                                manager.ClearAutoRealEarMeasurement();
                            }
                        }
                    }
                }

                InitializeTargetsAndResetDataManager();

                if (_remTool.CalibrationCapability == RemToolCalibrationCapability.Verification)
                {
                    // The is-true test treats a null result as not calibrated, so the wizard stays
                    // on this step.
                    if (ProbeTubeCalibrationSuccessful is true)
                    {
                        ExecuteNext(null);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Tools that measure unaided gain stop at the Unaided step. Other tools record a null unaided
    /// gain once and go straight on to Aided.
    /// </summary>
    private void NavigateToUnaided()
    {
        using (ApplicationCursorManager.SetDisposableCursor(CursorType.Wait))
        {
            // GetValueOrDefault treats null as false, so an unknown calibration result is also
            // forced to success here.
            if (AlwaysEnableNextButton && !ProbeTubeCalibrationSuccessful.GetValueOrDefault())
            {
                ProbeTubeCalibrationSuccessful = true;
                IsProbeTubeCalibrationRunning = false;
            }

            AutoRealEarHelper.LogMessage("Navigate to Unaided step executed.");

            // State becomes UnaidedStep only on this path; otherwise the step goes from
            // Calibration straight to Aided.
            if (_remTool.SupportsUnaidedMeasurement)
            {
                State = UnaidedStep;
                return;
            }

            if (!HavePreviouslyNavigatedToUnaidedStep)
            {
                HavePreviouslyNavigatedToUnaidedStep = true;

                // The gain is saved only when measurements go to the aids; the status text and
                // success flags below are set either way.
                if (ApplyMeasurementsToAids)
                {
                    Instruments.ViewFrom(CurrentSide).ForEach(fi =>
                        fi.AutoRealEarMeasurementDataManager.ProcessAndSaveRealEarUnaidedGain(null));
                }

                UnaidedStatus = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.NoUnaidedGainIsNeeded);
                UnaidedMeasurementSuccessful = true;
                IsUnaidedMeasurementRunning = false;
            }

            // Reached on the first visit and on every later one, since only the block above is
            // guarded.
            NavigateToAided();
        }
    }

    private void NavigateToAided()
    {
        using (ApplicationCursorManager.SetDisposableCursor(CursorType.Wait))
        {
            AutoRealEarHelper.LogMessage("Navigate to Aided step executed.");

            State = AidedStep;

            // When Next is always enabled and the unaided result is not true, the same null gain
            // is saved and unaided is marked done. Unlike NavigateToUnaided, no status text is set
            // and this runs on every visit.
            if (AlwaysEnableNextButton && !UnaidedMeasurementSuccessful.GetValueOrDefault())
            {
                if (ApplyMeasurementsToAids)
                {
                    Instruments.ViewFrom(CurrentSide).ForEach(fi =>
                        fi.AutoRealEarMeasurementDataManager.ProcessAndSaveRealEarUnaidedGain(null));
                }

                UnaidedMeasurementSuccessful = true;
                IsUnaidedMeasurementRunning = false;
            }
        }
    }

    /// <summary>
    /// Works out which curves to measure from the graphs, forces aided success when Next is always
    /// enabled and no old data is kept, then enters the step.
    /// </summary>
    private void NavigateToManualAdjust()
    {
        using (ApplicationCursorManager.SetDisposableCursor(CursorType.Wait))
        {
            AutoRealEarHelper.LogMessage("Navigate to Manual Adjust step executed.");

            MeasureLoud = FittingGraphViewModels.Any(fg => fg.CompositeMeasurements.HasAnyLoudCurves);
            MeasureSoft = FittingGraphViewModels.Any(fg => fg.CompositeMeasurements.HasAnySoftCurves);
            // Example: with no graph holding MPO curves, or with one lacking an MPO validation
            // curve, the sweep level is -1.
            SelectedMPOSweepLevel = FittingGraphViewModels.FirstOrDefault(fg => fg.CompositeMeasurements.HasAnyMPOCurves)?.CompositeMeasurements.MPOValidationCurve?.Level ?? -1;

            if (AlwaysEnableNextButton && !AidedMeasurementSuccessful.GetValueOrDefault() && !ContinueWithExistingData)
            {
                SelectedTool.MeasureInstruments.ForEach(i =>
                {
                    // The target's Moderate entry, taken as third-octave output, is used as the
                    // curve of the model below. The indexer throws KeyNotFoundException if there
                    // is no Moderate entry.
                    var expectedResponse = ((IReadOnlyDictionary<InputLevelCategory, FittingSpectrum>)i.AutoRealEarMeasurementDataManager.Target)[InputLevelCategory.Moderate].GetOutputSpectrum(Bandwidth.ThirdOctave).ToSortedList();

                    var model = new LevelCurveSetModel<int, double>(InputLevelCategory.Moderate, SelectedTool.InputLevels[InputLevelCategory.Moderate], new[] { expectedResponse });

                    var modelSet = new Dictionary<InputLevelCategory, LevelCurveSetModel<int, double>>
                        { [InputLevelCategory.Moderate] = model };

                    // For each measuring instrument, the tolerance check runs first and
                    // SaveMeasuredModelError after it.
                    i.AutoRealEarMeasurementDataManager.IsMeasuredModelErrorWithinTolerance(modelSet);
                    i.AutoRealEarMeasurementDataManager.SaveMeasuredModelError();
                });

                AidedMeasurementSuccessful = true;
                IsAidedMeasurementRunning = false;

                // The response and speech-region pairs are replaced by pairs of empty
                // dictionaries, so curves from earlier runs are dropped.
                _measuredResponsesAfterFirstMeasurement = new Pair<IDictionary<InputLevelCategory, LevelCurveSetModel<int, double>>>(new Dictionary<InputLevelCategory, LevelCurveSetModel<int, double>>(), new Dictionary<InputLevelCategory, LevelCurveSetModel<int, double>>());
                _measuredResponsesAfterSecondMeasurement = new Pair<IDictionary<InputLevelCategory, LevelCurveSetModel<int, double>>>(new Dictionary<InputLevelCategory, LevelCurveSetModel<int, double>>(), new Dictionary<InputLevelCategory, LevelCurveSetModel<int, double>>());
                _speechRegionsAfterSecondMeasurement = new Pair<IDictionary<InputLevelCategory, LevelCurveSetModel<int, double>>>(new Dictionary<InputLevelCategory, LevelCurveSetModel<int, double>>(), new Dictionary<InputLevelCategory, LevelCurveSetModel<int, double>>());
            }

            State = ManualAdjustStep;
            ManualAdjustStatus = ContinueWithExistingData ? null : UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.ManualAdjustInProgress);
            // The null-conditional call covers a command that has not been created yet.
            _targetMatchCommand?.FireCanExecuteChanged();
        }
    }

    /// <summary>
    /// Runs without a wait cursor. The side switches to the target match side before the state
    /// changes, so Finish opens on that side.
    /// </summary>
    private void NavigateToFinish()
    {
        AutoRealEarHelper.LogMessage("Navigate to Finish step executed.");

        CurrentSide = REMTargetMatchSide;
        State = FinishStep;
    }

    #region Commands

    #region New Measurement

    /// <summary>
    /// The command is created on first access and cached in the field, so bindings always get the
    /// same instance.
    /// </summary>
    public ICommand NewMeasurementCommand => _newMeasurementCommand ??= new DelegateCommand(ExecuteNewMeasurement);

    private void ExecuteNewMeasurement(object o)
    {
        AutoRealEarHelper.LogMessage("New Measurement button clicked.");

        // False makes Calibration clear active real-ear data and lets Manual Adjust force aided
        // success; Adjust sets the opposite.
        ContinueWithExistingData = false;
        _measuredResponsesAfterSecondMeasurement = new Pair<IDictionary<InputLevelCategory, LevelCurveSetModel<int, double>>>(new Dictionary<InputLevelCategory, LevelCurveSetModel<int, double>>(), new Dictionary<InputLevelCategory, LevelCurveSetModel<int, double>>());
        _measuredResponsesAfterManualAdjustments = new Pair<IDictionary<InputLevelCategory, LevelCurveSetModel<int, double>>>(new Dictionary<InputLevelCategory, LevelCurveSetModel<int, double>>(), new Dictionary<InputLevelCategory, LevelCurveSetModel<int, double>>());
        _speechRegionsAfterSecondMeasurement = new Pair<IDictionary<InputLevelCategory, LevelCurveSetModel<int, double>>>(new Dictionary<InputLevelCategory, LevelCurveSetModel<int, double>>(), new Dictionary<InputLevelCategory, LevelCurveSetModel<int, double>>());
        _speechRegionsAfterManualAdjustments = new Pair<IDictionary<InputLevelCategory, LevelCurveSetModel<int, double>>>(new Dictionary<InputLevelCategory, LevelCurveSetModel<int, double>>(), new Dictionary<InputLevelCategory, LevelCurveSetModel<int, double>>());
        
        FittingGraphViewModels.ForEach(vm =>
        {
            vm.CompositeMeasurements.ClearMeasurements();
            SetResponseAndTargetCurveVisibility(vm);
        });

        NavigateToSetup();
    }

    #endregion

    #region Adjust

    public ICommand AdjustCommand => _adjustCommand ??= new DelegateCommand(ExecuteAdjust);

    private void ExecuteAdjust(object o)
    {
        AutoRealEarHelper.LogMessage("Adjust button clicked.");

        // Keeps the measurements and drops only previous targets and audiogram data. As a result,
        // Calibration will not clear real-ear data and Manual Adjust shows no status text.
        ContinueWithExistingData = true;
        FittingGraphViewModels.ForEach(vm => vm.CompositeMeasurements.ClearPreviousTargetsAndAudiogramData());
        NavigateToSetup();
    }

    #endregion

    #region Ok

    public ICommand OkCommand => _okCommand ??= new DelegateCommand(ExecuteOk, CanExecuteOk);

    /// <summary>
    /// Example: in ManualAdjustStep after New Measurement, ContinueWithExistingData is false and OK
    /// stays disabled. After Adjust, OK needs aided measuring stopped and a manual adjust result of
    /// true, with null counting as false. Every state other than Manual Adjust and Finish disables
    /// OK.
    /// </summary>
    private bool CanExecuteOk(object o) => SelectedTool != null && IsInstrumentStateValid(REMTargetMatchSide) &&

                                           State switch
                                           {
                                               ManualAdjustStep => !IsAidedMeasurementRunning && ContinueWithExistingData && ManualAdjustMeasurementSuccessful == true,
                                               FinishStep       => true,
                                               _                => false
                                           };

    private void ExecuteOk(object o)
    {
        AutoRealEarHelper.LogMessage("OK button clicked.");
        // Result is set before CloseRequested is raised, so a handler already sees Completed.
        Result = RealEarMeasurementWizardResult.Completed;
        CloseRequested?.Invoke(this, EventArgs.Empty);
    }

    #endregion

    #region Cancel

    public ICommand CancelCommand => _cancelCommand ??= new DelegateCommand(ExecuteCancel, CanExecuteCancel);

    /// <summary>
    /// The order of the checks decides the outcome. A critical error always allows cancel, and a
    /// launched but unprepared system blocks it. A disconnected tool allows it even while a
    /// measurement runs. Otherwise any running measurement blocks it.
    /// </summary>
    private bool CanExecuteCancel(object o)
    {
        if (HasCriticalError)
        {
            return true;
        }

        if (HasToolBeenLaunched && !IsSystemPrepared)
        {
            return false;
        }

        if (!ToolIsConnected)
        {
            return true;
        }

        if (IsProbeTubeCalibrationRunning || IsUnaidedMeasurementRunning || IsAidedMeasurementRunning)
        {
            return false;
        }

        return true;
    }

    private void ExecuteCancel(object o)
    {
        AutoRealEarHelper.LogMessage("Cancel button clicked.");

        // Repeats the CanExecute check, because the command can be executed without that check
        // having been consulted.
        if (!CanExecuteCancel(null))
        {
            return;
        }

        if (HavePreviouslyNavigatedToCalibrationStep)
        {
            // The question is asked only after Calibration was visited and some instrument has an
            // active measured real ear; answering No keeps the wizard open.
            if (Instruments.ViewFrom(CurrentSide).Any(fi => fi.AutoRealEarMeasurementDataManager.IsMeasuredRealEarActive) && SimpleCustomWpfMessageBox.Show(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.ExitWithoutMeasurement), UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.ExitWithoutMeasurementTitle), MessageBoxButtons.YesNo, CustomMessageBoxIcon.Warning, "", null) == CustomMessageBoxResult.No)
            {
                return;
            }
        }

        // Scanning is stopped only when its own command would allow it.
        if (CanExecuteStopScanTools(o))
        {
            StopScanTools();
        }

        Result = RealEarMeasurementWizardResult.Cancelled;
        CloseRequested?.Invoke(this, EventArgs.Empty);
    }

    #endregion

    #endregion

    #region UI Restrictions

    public override bool AllowSideChange
    {
        // The side may change in Setup before a tool is launched and while not continuing with old
        // data, or in Manual Adjust when the target match side is binaural.
        get => (State == SetupStep && !HasToolBeenLaunched && !ContinueWithExistingData) || (State == ManualAdjustStep && REMTargetMatchSide == FittingSide.Binaural);
    }

    #endregion

    #region Base Method Overrides

    /// <summary>
    /// Set on the first calibration visit; it guards the one-time clearing and target setup.
    /// </summary>
    private bool HavePreviouslyNavigatedToCalibrationStep { get; set; }

    /// <summary>
    /// Set on the first Unaided visit when the tool cannot measure unaided gain.
    /// </summary>
    private bool HavePreviouslyNavigatedToUnaidedStep { get; set; }

    /// <summary>
    /// Base activation runs first. Only Setup and Review are valid starting states, and any other
    /// state throws before graphs are activated or events are subscribed.
    /// </summary>
    protected override void SetActive()
    {
        AutoRealEarHelper.LogMessage("SetActive: activating the view model.");
        base.SetActive();

        switch (State)
        {
            case SetupStep:
                NavigateToSetup();
                break;
            case ReviewStep:
                LoadExistingMeasurementData();
                break;
            default:
                throw new InvalidOperationException($"Unexpected starting state '{State}' encountered in {nameof(SetActive)}. " +
                                                    $"Valid starting states are '{SetupStep}' and '{ReviewStep}'.");
        }

        // For each side, the graph is activated, its curves and watermark are refreshed, and its
        // instrument's live-disconnected change is subscribed.
        FittingGraphViewModels.ForEachSide((vm, side) =>
        {
            vm.IsActive = true;
            SetResponseAndTargetCurveVisibility(vm);
            this.RefreshDisconnectedWatermark(side);
            Instruments[side].LiveDisconnectedModeChanged += AutoRealEarViewModel_SameInstrumentConnectedChanged;
        });

        // Feature state changes are subscribed for the instruments viewed from SupportedSide, not
        // for each graph side.
        Instruments.ViewFrom(SupportedSide).ForEach(fittingInstrument => fittingInstrument.FeatureStateChanged += FittingInstrument_FeatureStateChanged);
    }
    #endregion
}
