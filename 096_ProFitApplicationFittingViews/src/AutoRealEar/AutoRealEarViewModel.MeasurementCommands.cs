/*
 * Connects a real-ear measurement tool's events to this view model and provides the wizard's
 * commands: target match, start and stop for calibration, unaided, aided and manual-adjust
 * measurements, and Next. Each command is built lazily as a DelegateCommand that pairs an Execute
 * method with a CanExecute method. The CanExecute methods check the selected tool, the connection,
 * any critical error, the running flags and the instrument state for REMTargetMatchSide. Each
 * start method resets its tool operation, sets its parameters, starts it and sets a running flag
 * that the CanExecute methods read; none of these methods sets that flag back to false.
 * Manual-adjust measurement reuses the aided operation, and AttachToolEvents and DetachToolEvents
 * have to stay mirror images of each other.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.Managers.AutoRealEar;
using ProFit.Application.FittingViews.FittingGraphs;
using ProFit.Application.FittingViews.Properties;
using ProFit.Framework.Components;
using ProFit.Framework.Undo;
using ProFitStringEnums;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Application.FittingViews.AutoRealEar.IMC;
using ProFit.Application.MVC;
using ProFit.DataTracking.DataTrackingObjects;
using ProFit.Framework.Communications;
using ProFit.RemoteProgramming.Data;
using Zenrovio.Shared.Controls.WPF;
using Zenrovio.Shared.Framework.MVVM;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Fitting.Services;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Services;

namespace ProFit.Application.FittingViews.AutoRealEar
{
    public partial class AutoRealEarViewModel : AdjustmentFittingViewModel
    {
        /// <summary>
        /// Subscribes this view model to the tool's connection and error events and to the status,
        /// state and data events of the launch, calibration, unaided and aided operations. Every
        /// operation's StatusUpdated goes to the one shared RemTool_Operation_StatusUpdated
        /// handler. Because += on an event adds another subscription each time, calling this twice
        /// without DetachToolEvents in between makes every handler run twice. Unlike
        /// DetachToolEvents, it does not check _remTool for null first.
        /// </summary>
        private void AttachToolEvents()
        {
            _remTool.ConnectionStatusChanged +=
                new RemToolEventHandler(RemTool_ConnectionStatusChanged);

            _remTool.ToolError +=
                new RemToolErrorHandler(RemTool_ToolError);

            _remTool.LaunchOperation.StatusUpdated +=
                new RemOperationEventHandler(RemTool_Operation_StatusUpdated);

            _remTool.LaunchOperation.StateUpdated +=
                new RemOperationEventHandler(RemTool_LaunchOperation_StateUpdated);

            _remTool.CalibrationOperation.StatusUpdated +=
                new RemOperationEventHandler(RemTool_Operation_StatusUpdated);

            _remTool.CalibrationOperation.StateUpdated +=
                new RemOperationEventHandler(RemTool_CalibrationOperation_StateUpdated);

            // Calibration data is only subscribed when the tool reports full Calibration
            // capability, and DetachToolEvents repeats the same test so that it removes exactly
            // what was added here.
            if (_remTool.CalibrationCapability == RemToolCalibrationCapability.Calibration)
            {
                _remTool.CalibrationOperation.DataReceived +=
                    new RemCalibrationDataHandler(RemTool_CalibrationOperation_DataReceived);
            }

            // The unaided operation is wired only for tools that support unaided measurement, so
            // its status, state, data and mute hooks are all left alone on other tools.
            if (_remTool.SupportsUnaidedMeasurement)
            {
                _remTool.UnaidedOperation.StatusUpdated +=
                    new RemOperationEventHandler(RemTool_Operation_StatusUpdated);

                _remTool.UnaidedOperation.StateUpdated +=
                    new RemOperationEventHandler(RemTool_UnaidedOperation_StateUpdated);

                _remTool.UnaidedOperation.DataReceived +=
                    new RemMeasurementDataHandler(RemTool_UnaidedOperation_DataReceived);

                // MuteHandler is a settable property rather than an event, so this assignment
                // replaces any earlier handler. The lambda reads REMTargetMatchSide when the tool
                // calls it, not when the handler is attached.
                _remTool.UnaidedOperation.MuteHandler = delegate(IRemOperation sender, bool mute)
                {
                    MuteHearingAids(mute, REMTargetMatchSide);
                };
            }

            _remTool.AidedOperation.StatusUpdated +=
                new RemOperationEventHandler(RemTool_Operation_StatusUpdated);

            _remTool.AidedOperation.StateUpdated +=
                new RemOperationEventHandler(RemTool_AidedOperation_StateUpdated);

            _remTool.AidedOperation.DataReceived +=
                new RemMeasurementDataHandler(RemTool_AidedOperation_DataReceived);

            // These two hooks are single-delegate properties: the aided operation calls back here
            // when a measurement completes and when it needs to know whether the results are
            // within tolerance.
            _remTool.AidedOperation.MeasurementCompleteHandler =
                new RemAidedMeasurementCompleteHandler(RemTool_AidedOperation_MeasurementComplete);

            _remTool.AidedOperation.AreWithinToleranceHandler =
                new Func<IRemOperation, bool>(RemTool_AidedOperation_AreMeasurementsWithinTolerance);

            _remTool.AidedOperation.MuteHandler = delegate(IRemOperation sender, bool mute)
            {
                MuteHearingAids(mute, REMTargetMatchSide);
            };
        }

        /// <summary>
        /// Undoes AttachToolEvents. A new delegate made from the same target and method compares
        /// equal to the one added earlier, so each -= removes the matching subscription. The
        /// capability checks repeat those in AttachToolEvents; if the tool's capability flags
        /// changed between the two calls, the conditional handlers would not be removed
        /// symmetrically.
        /// </summary>
        private void DetachToolEvents()
        {
            // A null tool means nothing was attached, so the method returns without touching
            // anything.
            if (_remTool == null) { return; }

            _remTool.ConnectionStatusChanged -=
                new RemToolEventHandler(RemTool_ConnectionStatusChanged);

            _remTool.ToolError -=
                new RemToolErrorHandler(RemTool_ToolError);

            _remTool.LaunchOperation.StatusUpdated -=
                new RemOperationEventHandler(RemTool_Operation_StatusUpdated);

            _remTool.LaunchOperation.StateUpdated -=
                new RemOperationEventHandler(RemTool_LaunchOperation_StateUpdated);

            _remTool.CalibrationOperation.StatusUpdated -=
                new RemOperationEventHandler(RemTool_Operation_StatusUpdated);

            _remTool.CalibrationOperation.StateUpdated -=
                new RemOperationEventHandler(RemTool_CalibrationOperation_StateUpdated);

            if (_remTool.CalibrationCapability == RemToolCalibrationCapability.Calibration)
            {
                _remTool.CalibrationOperation.DataReceived -=
                    new RemCalibrationDataHandler(RemTool_CalibrationOperation_DataReceived);
            }

            if (_remTool.SupportsUnaidedMeasurement)
            {
                _remTool.UnaidedOperation.StatusUpdated -=
                    new RemOperationEventHandler(RemTool_Operation_StatusUpdated);

                _remTool.UnaidedOperation.StateUpdated -=
                    new RemOperationEventHandler(RemTool_UnaidedOperation_StateUpdated);

                _remTool.UnaidedOperation.DataReceived -=
                    new RemMeasurementDataHandler(RemTool_UnaidedOperation_DataReceived);

                // Clearing the property drops the view model's reference from the unaided
                // operation, because a mute handler cannot be removed with -=.
                _remTool.UnaidedOperation.MuteHandler = null;
            }

            _remTool.AidedOperation.StatusUpdated -=
                new RemOperationEventHandler(RemTool_Operation_StatusUpdated);

            _remTool.AidedOperation.StateUpdated -=
                new RemOperationEventHandler(RemTool_AidedOperation_StateUpdated);

            _remTool.AidedOperation.DataReceived -=
                new RemMeasurementDataHandler(RemTool_AidedOperation_DataReceived);

            // The aided operation's complete, tolerance and mute hooks are cleared by assigning
            // null, since they are properties and not events.
            _remTool.AidedOperation.MeasurementCompleteHandler = null;
            _remTool.AidedOperation.AreWithinToleranceHandler = null;
            _remTool.AidedOperation.MuteHandler = null;
        }

        #region TargetMatchCommand
        /// <summary>
        /// Created on first access and cached, so bindings always receive the same command
        /// instance.
        /// </summary>
        public ICommand TargetMatchCommand
        {
            get
            {
                if (_targetMatchCommand == null)
                {
                    _targetMatchCommand = new DelegateCommand(ExecuteTargetMatchCommand, CanExecuteTargetMatchCommand);
                }

                return _targetMatchCommand;
            }
        }

        /// <summary>
        /// IMC compliance tools follow a shorter rule: they need a prepared system and no
        /// calibration, unaided or aided run in progress, with no connection, critical-error or
        /// instrument-state checks. Every other tool must be connected, have no critical error,
        /// have nothing running, and have valid instruments on REMTargetMatchSide.
        /// </summary>
        private bool CanExecuteTargetMatchCommand(object parameter)
        {
            #region Verify Hearing Aids are set up correctly
            if (this.SelectedTool == null)
                return false;

            if (this.SelectedTool is IMCComplianceRemTool)
            {
                return IsSystemPrepared &&
                    !IsProbeTubeCalibrationRunning &&
                    !IsUnaidedMeasurementRunning &&
                    !IsAidedMeasurementRunning;
            }

            if (!this.ToolIsConnected)
                return false;

            if (this.HasCriticalError)
                return false;

            if (IsProbeTubeCalibrationRunning ||
                IsUnaidedMeasurementRunning ||
                IsAidedMeasurementRunning)
                return false;

            if (!IsInstrumentStateValid(REMTargetMatchSide))
                return false;
            #endregion

            return true;
        }

        /// <summary>
        /// Runs a target-fit-all best fit for REMTargetMatchSide. If that succeeds, it throws away
        /// all manual-adjustment results so that the manual adjust step starts again against the
        /// new fit.
        /// </summary>
        private void ExecuteTargetMatchCommand(object parameter)
        {
            AutoRealEarHelper.LogMessage("Target Match clicked.");
            RealEarMeasurementWizardData.TrackAction(RealEarMeasurementWizardAction.TargetMatch);

            using (ApplicationCursorManager.SetDisposableCursor(CursorType.WaitReadOnly))
            {
                // If the best fit reports failure, the method returns before any state changes,
                // and the using block still restores the cursor on that early return.
                if (!AppController.Instance.SessionController.FittingController.Model.TryExecuteBestFit(
                    REMTargetMatchSide,
                    BestFitMode.TargetFitAll,
                    BestFitPromptConditions.MissingData))
                {
                    return;
                }

                // Managed data after "Best Fit / Target Match"
                // Reset the after manual adjustior measured responses/speech regions
                _measuredResponsesAfterManualAdjustments = new Pair<IDictionary<InputLevelCategory, LevelCurveSetModel<int, double>>>(
                    new Dictionary<InputLevelCategory, LevelCurveSetModel<int, double>>(),
                    new Dictionary<InputLevelCategory, LevelCurveSetModel<int, double>>());

                _speechRegionsAfterManualAdjustments = new Pair<IDictionary<InputLevelCategory, LevelCurveSetModel<int, double>>>(
                    new Dictionary<InputLevelCategory, LevelCurveSetModel<int, double>>(),
                    new Dictionary<InputLevelCategory, LevelCurveSetModel<int, double>>());

                // Select Current Side after Target Match / BestFit
                CurrentSide = REMTargetMatchSide;

                // Clear Manual Adjust validation data
                foreach (Side side in REMTargetMatchSide.GetSingleDormerex2SideIterator())
                {
                    Instruments[side].AutoRealEarMeasurementDataManager.ClearManualAdjustValidationData();
                }
                AnyManualAdjustments = false;

                // When ContinueWithExistingData is set the status is cleared; otherwise it shows
                // the manual-adjust header text.
                ManualAdjustStatus = ContinueWithExistingData ? null : UITranslator.GetString(ProFitStringKeys.MANUAL_ADJUST_STATUS_HEADER);

                // Clear the manual validation data for all fitting graphs
                FittingGraphViewModels.ForEach(vm =>
                {
                    //clear validation data for current side tabs
                    vm.CompositeMeasurements.ClearManualAdjustValidationMeasurements();

                    // Hide the Response and Target curves
                    SetResponseAndTargetCurveVisibility(vm);
                });
            }
        }

        /// <summary>
        /// A feature change counts as a manual adjustment only while the wizard is on the manual
        /// adjust step. It marks that an adjustment was made and clears the last result and status,
        /// so Next then requires a fresh successful manual-adjust measurement.
        /// </summary>
        private void FittingInstrument_FeatureStateChanged(object sender, EventArgs e)
        {
            if (State == ManualAdjustStep)
            {
                AnyManualAdjustments = true;
                ManualAdjustMeasurementSuccessful = null;
                ManualAdjustStatus = null;
            }
        }
        #endregion

        #region StartCalibrationCommand
        public ICommand StartCalibrationCommand
        {
            get
            {
                if (_startCalibrationCommand == null)
                {
                    _startCalibrationCommand = new DelegateCommand(ExecuteStartCalibration, CanExecuteStartCalibration);
                }

                return _startCalibrationCommand;
            }
        }

        /// <summary>
        /// Only checks that calibration itself is not running; it does not look at whether an
        /// unaided or aided measurement is in progress.
        /// </summary>
        private bool CanExecuteStartCalibration(Object o)
        {
            #region Disable if nothing is selected
            if (this.SelectedTool == null)
                return false;
            #endregion

            #region Disable command if tool has a critical error
            if (HasCriticalError)
                return false;
            #endregion

            return (!IsProbeTubeCalibrationRunning &&
                this.ToolIsConnected &&
                IsInstrumentStateValid(REMTargetMatchSide));
        }

        /// <summary>
        /// Uses SetCursor rather than a using scope, so nothing in this method restores the cursor.
        /// It shows the Wait cursor if the operation can be stopped and WaitReadOnly otherwise.
        /// </summary>
        private void ExecuteStartCalibration(Object o)
        {
            // sets cursor
            ApplicationCursorManager.SetCursor(_remTool.CalibrationOperation.CanStop ? CursorType.Wait : CursorType.WaitReadOnly);
            AutoRealEarHelper.LogMessage("Start calibration clicked.");
            RealEarMeasurementWizardData.TrackAction(RealEarMeasurementWizardAction.StartCaliberation);
            // Clears the previous calibration result, warning and tool error so that
            // CanExecuteNext on the calibration step stays false until a new result arrives.
            ProbeTubeCalibrationSuccessful = null;
            ProbeTubeCalibrationHasWarning = false;
            _lastToolError = null;

            // The operation is reset before its parameters are set and before it is started; this
            // is the same Reset, SetParameters, Start order used by every start command here.
            _remTool.CalibrationOperation.Reset();

            _remTool.CalibrationOperation.SetParameters(130);

            CalibrationStatus = UITranslator.GetString(ProFitStringKeys.CALIBRATION_STATUS_RUNNING);
            _remTool.CalibrationOperation.Start();

            // Setting the flag after Start disables this start command and enables the stop
            // command, through their CanExecute methods.
            IsProbeTubeCalibrationRunning = true;
        }
        #endregion

        #region StopCalibrationCommand
        public ICommand StopCalibrationCommand
        {
            get
            {
                if (_stopCalibrationCommand == null)
                {
                    _stopCalibrationCommand = new DelegateCommand(ExecuteStopCalibration, CanExecuteStopCalibration);
                }

                return _stopCalibrationCommand;
            }
        }

        /// <summary>
        /// The null-conditional chain with ?? false disables the command instead of throwing when
        /// there is no tool or no calibration operation. Stop is offered only while calibration
        /// runs and the operation reports that it can stop.
        /// </summary>
        private bool CanExecuteStopCalibration(object o)
        {
            if (HasCriticalError)
                return false;

            return IsProbeTubeCalibrationRunning && this.ToolIsConnected && (_remTool?.CalibrationOperation?.CanStop ?? false);
        }

        /// <summary>
        /// Only asks the operation to stop; IsProbeTubeCalibrationRunning is not changed here.
        /// </summary>
        private void ExecuteStopCalibration(object o)
        {
            AutoRealEarHelper.LogMessage("Stop calibration clicked.");
            _remTool.CalibrationOperation.Stop();
        }
        #endregion

        #region StartUnaidedMeasurementCommand
        public ICommand StartUnaidedMeasurementCommand
        {
            get
            {
                if (_startUnaidedMeasurementCommand == null)
                {
                    _startUnaidedMeasurementCommand = new DelegateCommand(ExecuteStartUnaidedMeasurementCommand, CanExecuteStartUnaidedMeasurementCommand);
                }

                return _startUnaidedMeasurementCommand;
            }
        }

        /// <summary>
        /// As with calibration, only the unaided run itself is checked, so this does not block
        /// while calibration or aided measurement is running.
        /// </summary>
        private bool CanExecuteStartUnaidedMeasurementCommand(object o)
        {
            #region Disable if nothing is selected
            if (this.SelectedTool == null)
                return false;
            #endregion

            #region Disable command if tool has a critical error
            if (HasCriticalError)
                return false;
            #endregion

            return  (!IsUnaidedMeasurementRunning &&
                this.ToolIsConnected && 
                IsInstrumentStateValid(REMTargetMatchSide));
        }

        /// <summary>
        /// Follows the same pattern as calibration: choose the cursor, clear the last result and
        /// error, then Reset, SetParameters, status text, Start, and set the flag.
        /// </summary>
        private void ExecuteStartUnaidedMeasurementCommand(object o)
        {
            ApplicationCursorManager.SetCursor(_remTool.UnaidedOperation.CanStop ? CursorType.Wait : CursorType.WaitReadOnly);
            AutoRealEarHelper.LogMessage("Start unaided measurement clicked.");
            RealEarMeasurementWizardData.TrackAction(RealEarMeasurementWizardAction.StartUnaidedMeasurement);
            UnaidedMeasurementSuccessful = null;
            _lastToolError = null;

            _remTool.UnaidedOperation.Reset();

            _remTool.UnaidedOperation.SetParameters(130);
            UnaidedStatus = UITranslator.GetString(ProFitStringKeys.UNAIDED_STATUS_RUNNING);
            _remTool.UnaidedOperation.Start();

            IsUnaidedMeasurementRunning = true;
        }
        #endregion

        #region StopUnaidedMeasurementCommand
        public ICommand StopUnaidedMeasurementCommand
        {
            get
            {
                if (_stopUnaidedMeasurementCommand == null)
                {
                    _stopUnaidedMeasurementCommand = new DelegateCommand(ExecuteStopUnaidedMeasurementCommand, CanExecuteStopUnaidedMeasurementCommand);
                }

                return _stopUnaidedMeasurementCommand;
            }
        }

        /// <summary>
        /// Stop is offered only while the unaided run is active, the tool is connected and the
        /// unaided operation exists and can stop.
        /// </summary>
        private bool CanExecuteStopUnaidedMeasurementCommand(object o)
        {
            if (HasCriticalError)
                return false;

            return IsUnaidedMeasurementRunning && this.ToolIsConnected && (_remTool?.UnaidedOperation?.CanStop ?? false);
        }

        /// <summary>
        /// Stops the tool operation only; the running flag is left as it is.
        /// </summary>
        private void ExecuteStopUnaidedMeasurementCommand(object o)
        {
            AutoRealEarHelper.LogMessage("Stop unaided measurement clicked.");
            _remTool.UnaidedOperation.Stop();
        }
        #endregion

        #region StartAidedMeasurementCommand
        public ICommand StartAidedMeasurementCommand
        {
            get
            {
                if (_startAidedMeasurementCommand == null)
                {
                    _startAidedMeasurementCommand = new DelegateCommand(ExecuteStartAidedMeasurementCommand, CanExecuteStartAidedMeasurementCommand);
                }

                return _startAidedMeasurementCommand;
            }
        }

        /// <summary>
        /// Blocks only on a running aided measurement, not on calibration or unaided runs.
        /// </summary>
        private bool CanExecuteStartAidedMeasurementCommand(object o)
        {
            #region Disable if nothing is selected
            if (this.SelectedTool == null)
                return false;
            #endregion

            #region Disable command if tool has a critical error
            if (HasCriticalError)
                return false;
            #endregion

            return (!IsAidedMeasurementRunning &&
                this.ToolIsConnected &&
                IsInstrumentStateValid(REMTargetMatchSide));
        }

        /// <summary>
        /// Preparation runs under a WaitReadOnly cursor scope: clear the result, replace the
        /// first-measurement responses with empty dictionaries, clear every graph's measurements,
        /// then reset and configure the aided operation. The scope ends before the longer-lasting
        /// cursor is set and the operation started, so disposing it cannot overwrite the cursor
        /// chosen from CanStop.
        /// </summary>
        private void ExecuteStartAidedMeasurementCommand(object o)
        {
            using (ApplicationCursorManager.SetDisposableCursor(CursorType.WaitReadOnly))
            {
                AutoRealEarHelper.LogMessage("Start aided measurement clicked.");
                RealEarMeasurementWizardData.TrackAction(RealEarMeasurementWizardAction.StartAidedMeasurement);

                AidedMeasurementSuccessful = null;

                _measuredResponsesAfterFirstMeasurement = new Pair<IDictionary<InputLevelCategory, LevelCurveSetModel<int, double>>>(
                    new Dictionary<InputLevelCategory, LevelCurveSetModel<int, double>>(),
                    new Dictionary<InputLevelCategory, LevelCurveSetModel<int, double>>());

                // Every fitting graph loses all composite measurements here, not only the
                // manual-adjust ones that the manual-adjust start command clears.
                FittingGraphViewModels.ForEach(vm =>
                {
                    vm.CompositeMeasurements.ClearMeasurements();

                    // Hide the Response and Target curves
                    SetResponseAndTargetCurveVisibility(vm);
                });

                // The old model error is cleared only when measurements are applied to the aids,
                // so that the aided step can produce new recommendations. This covers the
                // instruments seen from the target match side.
                if (ApplyMeasurementsToAids)
                {
                    // Clear the previous measured model error so we get new recommendations when the Aided step completes.
                    foreach (var instrument in Instruments.ViewFrom(this.REMTargetMatchSide))
                    {
                        // Only runs when ApplyMeasurementsToAids is set. It clears the stored
                        // model error for each instrument seen from the target-match side, so a
                        // completed aided step can produce new recommendations.
                        instrument.AutoRealEarMeasurementDataManager.ClearMeasuredModelError();
                    }
                }

                _lastToolError = null;

                _remTool.AidedOperation.Reset();

                // Passes the chosen maximum sound level, the soft, medium and loud selections and
                // the MPO sweep level, with a final false. The manual-adjust start sends the same
                // arguments with true.
                _remTool.AidedOperation.SetParameters(
                    this.SelectedMaxSoundLevel,
                    MeasureSoft, MeasureMedium, MeasureLoud,
                    this.SelectedMPOSweepLevel, false);

                AidedStatus = null;
            }

            ApplicationCursorManager.SetCursor(_remTool.AidedOperation.CanStop ? CursorType.Wait : CursorType.WaitReadOnly);
            _remTool.AidedOperation.Start();
            IsAidedMeasurementRunning = true;
        }
        #endregion

        #region StopAidedMeasurementCommand
        public ICommand StopAidedMeasurementCommand
        {
            get
            {
                if (_stopAidedMeasurementCommand == null)
                {
                    _stopAidedMeasurementCommand = new DelegateCommand(ExecuteStopAidedMeasurementCommand, CanExecuteStopAidedMeasurementCommand);
                }

                return _stopAidedMeasurementCommand;
            }
        }

        /// <summary>
        /// The same conditions as the stop command for manual adjust, since both drive
        /// AidedOperation.
        /// </summary>
        private bool CanExecuteStopAidedMeasurementCommand(object o)
        {
            if (HasCriticalError)
                return false;

            return IsAidedMeasurementRunning && this.ToolIsConnected && (_remTool?.AidedOperation?.CanStop ?? false);
        }

        private void ExecuteStopAidedMeasurementCommand(object o)
        {
            AutoRealEarHelper.LogMessage("Stop aided measurement clicked.");
            _remTool.AidedOperation.Stop();
        }
        #endregion

        #region StartManualAdjustMeasurementCommand
        public ICommand StartManualAdjustMeasurementCommand
        {
            get
            {
                if (_startManualAdjustMeasurementCommand == null)
                {
                    _startManualAdjustMeasurementCommand = new DelegateCommand(ExecuteStartManualAdjustMeasurementCommand, CanExecuteStartManualAdjustMeasurementCommand);
                }

                return _startManualAdjustMeasurementCommand;
            }
        }

        /// <summary>
        /// Besides the usual checks, this needs either a manual adjustment or
        /// ContinueWithExistingData, plus at least one thing to measure. For example, with soft,
        /// medium and loud all false and SelectedMPOSweepLevel at -1 it returns false; with only
        /// MeasureLoud true it returns true. Any sweep level other than -1 also counts.
        /// </summary>
        private bool CanExecuteStartManualAdjustMeasurementCommand(object o)
        {
            #region Disable if nothing is selected
            if (this.SelectedTool == null)
                return false;
            #endregion

            #region Disable command if tool has a critical error
            if (HasCriticalError)
                return false;
            #endregion

            if (IsAidedMeasurementRunning ||
                !this.ToolIsConnected ||
                !IsInstrumentStateValid(REMTargetMatchSide))
            {
                return false;
            }

            return (AnyManualAdjustments || ContinueWithExistingData) &&
                (MeasureSoft || MeasureMedium || MeasureLoud || SelectedMPOSweepLevel != -1);
        }

        /// <summary>
        /// Works like the aided start but keeps the aided results. It clears only the manual-adjust
        /// validation data, on the graphs and on the instruments viewed from the target-match side,
        /// then runs AidedOperation with the final parameter true.
        /// </summary>
        private void ExecuteStartManualAdjustMeasurementCommand(object o)
        {
            using (ApplicationCursorManager.SetDisposableCursor(CursorType.WaitReadOnly))
            {
                AutoRealEarHelper.LogMessage("Start manual adjust measurement clicked.");
                RealEarMeasurementWizardData.TrackAction(RealEarMeasurementWizardAction.StartManualAdjustMeasurement);

                ManualAdjustMeasurementSuccessful = null;

                // Reset the after manual adjustior measured responses/speech regions
                _measuredResponsesAfterManualAdjustments = new Pair<IDictionary<InputLevelCategory, LevelCurveSetModel<int, double>>>(
                    new Dictionary<InputLevelCategory, LevelCurveSetModel<int, double>>(),
                    new Dictionary<InputLevelCategory, LevelCurveSetModel<int, double>>());

                _speechRegionsAfterManualAdjustments = new Pair<IDictionary<InputLevelCategory, LevelCurveSetModel<int, double>>>(
                    new Dictionary<InputLevelCategory, LevelCurveSetModel<int, double>>(),
                    new Dictionary<InputLevelCategory, LevelCurveSetModel<int, double>>());

                // Clear the manual validation data for all fitting graphs
                FittingGraphViewModels.ForEach(vm =>
                {
                    vm.CompositeMeasurements.ClearManualAdjustValidationMeasurements();
                });

                // Clear Manual Adjust validation data
                foreach (var instrument in Instruments.ViewFrom(this.REMTargetMatchSide))
                {
                    instrument.AutoRealEarMeasurementDataManager.ClearManualAdjustValidationData();
                }

                _lastToolError = null;

                _remTool.AidedOperation.Reset();

                _remTool.AidedOperation.SetParameters(
                    this.SelectedMaxSoundLevel,
                    MeasureSoft, MeasureMedium, MeasureLoud,
                    this.SelectedMPOSweepLevel, true);

                ManualAdjustStatus = null;
            }

            // The operation and the flag are shared with aided measurement, so
            // IsAidedMeasurementRunning is the flag set here. That disables both start commands
            // and enables both stop commands.
            ApplicationCursorManager.SetCursor(_remTool.AidedOperation.CanStop ? CursorType.Wait : CursorType.WaitReadOnly);
            _remTool.AidedOperation.Start();
            IsAidedMeasurementRunning = true;
        }
        #endregion

        #region StopManualAdjustMeasurementCommand
        public ICommand StopManualAdjustMeasurementCommand
        {
            get
            {
                if (_stopManualAdjustMeasurementCommand == null)
                {
                    _stopManualAdjustMeasurementCommand = new DelegateCommand(ExecuteStopManualAdjustMeasurementCommand, CanExecuteStopManualAdjustMeasurementCommand);
                }

                return _stopManualAdjustMeasurementCommand;
            }
        }

        /// <summary>
        /// This matches CanExecuteStopAidedMeasurementCommand exactly, because both stop the same
        /// AidedOperation.
        /// </summary>
        private bool CanExecuteStopManualAdjustMeasurementCommand(object o)
        {
            #region Disable command if tool has a critical error
            if (HasCriticalError)
                return false;
            #endregion
            return IsAidedMeasurementRunning && this.ToolIsConnected && (_remTool?.AidedOperation?.CanStop ?? false);
        }

        /// <summary>
        /// Logs the same message as the aided stop and stops the shared aided operation.
        /// </summary>
        private void ExecuteStopManualAdjustMeasurementCommand(object o)
        {
            AutoRealEarHelper.LogMessage("Stop aided measurement clicked.");
            _remTool.AidedOperation.Stop();
        }
        #endregion

        private bool AlwaysEnableNextButton => false;

        #region NextCommand
        public ICommand NextCommand
        {
            get
            {
                if (_nextCommand == null)
                    _nextCommand = new DelegateCommand(ExecuteNext, CanExecuteNext);

                return _nextCommand;
            }
        }

        /// <summary>
        /// ReviewStep is checked first, so Next is always enabled there, even with no tool
        /// selected. IMC compliance tools need only a prepared system and nothing running. Other
        /// tools must pass the connection, instrument, critical-error and idle checks, and then the
        /// current step's own rule decides.
        /// </summary>
        public bool CanExecuteNext(object o)
        {
            if (State == ReviewStep)
            {
                return true;
            }

            if (SelectedTool == null)
            {
                return false;
            }

            if (SelectedTool is IMCComplianceRemTool)
            {
                return IsSystemPrepared &&
                    !IsProbeTubeCalibrationRunning &&
                    !IsUnaidedMeasurementRunning &&
                    !IsAidedMeasurementRunning;
            }

            if (!this.ToolIsConnected)
            {
                return false;
            }

            if (!IsInstrumentStateValid(REMTargetMatchSide))
            {
                return false;
            }

            if (this.HasCriticalError)
            {
                return false;
            }

            if (this.IsProbeTubeCalibrationRunning ||
                this.IsUnaidedMeasurementRunning ||
                this.IsAidedMeasurementRunning)
            {
                return false;
            }

            if (this.AlwaysEnableNextButton)
            {
                return this.IsSystemPrepared;
            }

            bool result;
            switch (this.State)
            {
                case SetupStep:
                    result = this.IsSystemPrepared;
                    break;

                case CalibrationStep:
                    // The result flags are nullable, and null means no result yet (each start
                    // command resets its flag to null), so null counts as not successful.
                    result = ProbeTubeCalibrationSuccessful ?? false;
                    break;

                case UnaidedStep:
                    result = UnaidedMeasurementSuccessful ?? false;
                    break;

                case AidedStep:
                    result = AidedMeasurementSuccessful ?? false;
                    break;

                case ManualAdjustStep:
                    // If an Aid has been adjusted, the "next" button should follow the same rules as aided measurement
                    // regarding the possibility to still move forward in the wizard.
                    // Otherwise, if all aids are matched to the target, then it's OK to proceed to the review step
                    // without having made any measurements.
                    result = (!(_anyManualAdjustments || ContinueWithExistingData))
                        || (ManualAdjustMeasurementSuccessful != null && ManualAdjustMeasurementSuccessful.Value);
                    break;

                // Any state not listed keeps Next disabled.
                default:
                    result = false;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Moves the wizard one step forward: Setup, Calibration, Unaided, Aided, ManualAdjust,
        /// then Finish. Review wraps back to Setup, and a state not listed does nothing.
        /// </summary>
        public void ExecuteNext(object o)
        {
            AutoRealEarHelper.LogMessage("Next button clicked.");

            switch (State)
            {
                case ReviewStep:
                    NavigateToSetup();
                    break;

                case SetupStep:
                    NavigateToCalibration();
                    break;

                case CalibrationStep:
                    // With ContinueWithExistingData set, the unaided and aided steps are skipped
                    // and calibration goes straight to manual adjust.
                    if (ContinueWithExistingData)
                    {
                        NavigateToManualAdjust();
                    }
                    else
                    {
                        NavigateToUnaided();
                    }
                    break;

                case UnaidedStep:
                    NavigateToAided();
                    break;

                case AidedStep:
                    NavigateToManualAdjust();
                    break;

                case ManualAdjustStep:
                    NavigateToFinish();
                    break;
            }

            (_nextCommand as CommandBase)?.FireCanExecuteChanged();
        }
        #endregion
    }
}
