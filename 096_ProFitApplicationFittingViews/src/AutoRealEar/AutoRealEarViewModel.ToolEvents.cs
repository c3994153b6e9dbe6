/*
 * Tears down the real-ear measurement view when it goes inactive, re-syncs it after the hearing
 * aids change outside the tab, and handles every event the REM tool raises: connection changes,
 * errors, status text, operation state changes and measured data. Almost every tool callback
 * queues its work through _beginInvoke.BeginInvoke rather than touching view-model properties
 * inline. The field _lastToolError is shared by the error, status and state handlers. Once an
 * error is recorded, later status text is dropped, and later errors are handled only when they
 * raise a non-critical error to a critical one. Launch completion sets IsSystemPrepared and, on
 * success, builds the per-side targets that the measurement handlers and graphs then use.
 */
using ProFit.Framework.Components;
using ProFit.Framework.Configuration;
using Zenrovio.Shared.Controls.WPF;
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Threading;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Application.FittingViews.AutoRealEar.IMC;
using ProFit.Application.FittingViews.FittingGraphs;
using ProFit.Application.FittingViews.Graphing;
using ProFit.Application.MVC;
using ProFit.Application.MVC.Controllers;
using ProFit.Controls.CustomMessageCore;
using ProFit.Framework.Communications.FittingInterfacesAndTypes;
using ProFit.Framework.Preferences;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFit.Framework.Utils;
using ProFit.Resources.GlobalResources;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Services.RealEarModeling.AcousticViewConversion;
using ProFitStringEnums;
using System.Windows;
using MessageBoxButtons = Shared.Framework.MVVM.MessageBoxButtons;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace ProFit.Application.FittingViews.AutoRealEar;

public partial class AutoRealEarViewModel : AdjustmentFittingViewModel
{
	#region SetInactive

	/// <summary>
	/// Teardown order matters. Tool events are detached before the save and before the tool is
	/// disconnected, so no further callbacks are queued while the tool is being released.
	/// Instrument event handlers are removed last, after the tool is gone.
	/// </summary>
	protected override void SetInactive()
	{
		AutoRealEarHelper.LogMessage("SetInactive: deactivating the view model.");

		// deactivate the tab
		base.SetInactive();

		// return the hearing aids to their prior state
		_autoRealEarHearingAidStateScope?.Dispose();

		// detach tool events
		DetachToolEvents();

		// attempt save after successful completion of the measurement wizard
		if (Result == RealEarMeasurementWizardResult.Completed)
		{
            // When _remTool is not an IMCRemTool, imcRemTool is null and supportsStoreData is
            // false, so StoreData below is only ever called on a non-null tool.
            var imcRemTool = _remTool as IMCRemTool;
            var supportsStoreData = imcRemTool != null &&
                imcRemTool.SupportsStoreData &&
                UIConfigurationManager.SupportsUIConfigurationFeature(UIConfigurationFeature.RemImcModuleSave);

            // A missing or unparsable setting yields null, which is treated as false.
            var forceEnable = AppConfigSettings.GetAppSettingBool("EnableAdvancedREMForAllMfg") ?? false;
            // Because || binds looser than &, this reads as forceEnable OR (snapshot feature AND
            // supportsStoreData). With forceEnable true, the autosave runs even for a non-IMC
            // tool, while StoreData below still needs supportsStoreData.
            if (forceEnable || UIConfigurationManager.SupportsUIConfigurationFeature(UIConfigurationFeature.RemSnapshotSave) & supportsStoreData)
            {
                try
                {
                    // The save is an autosave-only attempt with no callbacks passed.
                    var sessionController = AppController.Instance.SessionController;
                    var title = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.FittingViews_Generic_ErrorCaption);
                    var sessionSaveModel = SessionSaveModel.CreateSaveModelForAutosave(title);
                    sessionController.AttemptSave(SessionSaveReason.AutoSaveOnly, sessionSaveModel, null, null);
                }
                catch (Exception e)
                {
                    // The exception is logged and swallowed so the rest of the teardown (tool
                    // disconnect, event removal, preference commit) still runs.
                    BasicLogManager.GetLogger(GetType()).Error("Unexpected error saving post-REM snapshot.", e);
                }
            }

            // StoreData depends only on supportsStoreData, not on whether the autosave above ran
            // or succeeded.
            if (supportsStoreData)
            {
                imcRemTool.StoreData();
            }
		}

		// clean up the IMC REM objects overriding RemViewModel logic
		_remTool?.Disconnect();
		_remTool = null;
		DisposeTools();

		// reset
		FittingGraphViewModels.ForEachSide((vm, side) =>
		{
			// Removing a delegate that was never added is a no-op in C#, so this is harmless for
			// sides that were never hooked.
			Instruments[side].LiveDisconnectedModeChanged -= AutoRealEarViewModel_SameInstrumentConnectedChanged;
			vm.IsActive = false;
		});
		// FeatureStateChanged is removed only from instruments on SupportedSide.
		Instruments.ViewFrom(SupportedSide).ForEach(fittingInstrument =>
		                                fittingInstrument.FeatureStateChanged -=
		                                FittingInstrument_FeatureStateChanged);

		// Preference changes made while the tab was open are committed when leaving it.
		UserPreferencesManagerProxy.Manager.CommitPendingUpdates(true);

		// Clear out any legend objects
		LegendHelper.ClearUnloadedGraphLegendObjects();
	}

	#endregion

	#region RefreshAdjustmentViewModels

	/// <summary>
	/// Logic to re-initialize the state of the View Model when the aid has been modified outside of this tab. For
	/// example, if Zenrovio Toolkit or Polaris has modified the feature data inside the aid.
	/// </summary>
	protected override void RefreshAdjustmentViewModels()
	{
		// This should always run on the UI thread, so ensure this is true and run on the UI thread.
		var dispatcher = System.Windows.Application.Current.Dispatcher;
		// On a background thread, the call is replayed synchronously on the UI dispatcher, and the
		// return keeps the body from running a second time on the original thread.
		if (!dispatcher.CheckAccess())
		{
			dispatcher.Invoke(RefreshAdjustmentViewModels);
			return;
		}
		// The base refresh runs first, then experience level, fitting formula and acoustic options
		// are re-read in that order from the updated aid.
		base.RefreshAdjustmentViewModels();
		RefreshExperienceLevelStatus();
		RefreshFittingFormula();
		RefreshAcousticOptions();
	}

	/// <summary>
	/// Each instrument on SupportedSide writes its average gain curve into the matching side
	/// property. Any side other than Right is written to LeftAverageREUGPoints.
	/// </summary>
	private void RefreshAverageREUGCurves()
	{
		foreach (var fittingInstrument in Instruments.ViewFrom(SupportedSide))
		{
			var averageREUG = GetAverageRealEarUseGain(fittingInstrument);
			if (fittingInstrument.Side == Side.Right)
			{
				RightAverageREUGPoints = averageREUG.ToSortedList();
			}
			else
			{
				LeftAverageREUGPoints = averageREUG.ToSortedList();
			}
		}
	}

	private Spectrum GetAverageRealEarUseGain(IFittingInstrument fittingInstrument)
	{
		var converter = fittingInstrument.VirtualHearingAid.GetComponent<IAcousticViewConversionService>();
		// Keeps third-octave frequencies strictly between 99 and 10001 Hz. For example, 100 and
		// 10000 are kept while 80 and 12500 are dropped, so the curve spans 100 Hz to 10 kHz.
		var thirdOctaveSpectrum = new SpectrumDefinition(SpectrumDefinition.ThirdOctave.Frequencies.Where(f => f>99 && f<10001));
		return converter.GetAverageRealEarUnaidedGain(thirdOctaveSpectrum, fittingInstrument.ModelAndTargetParameters.FittingFormula, null);
	}

	/// <summary>
	/// Null or inactive graphs are left untouched. Otherwise all response curves are hidden, and
	/// target and audiogram elements are shown according to the measured levels and whether the
	/// wizard is on the review step.
	/// </summary>
	private void SetResponseAndTargetCurveVisibility(FittingGraphViewModel fittingGraphViewModel)
	{
		if (fittingGraphViewModel == null)
		{
			return;
		}

		if (!fittingGraphViewModel.IsActive)
		{
			return;
		}

		fittingGraphViewModel.ResponseCurves.SetSoftVisibility(false);
		fittingGraphViewModel.ResponseCurves.SetAverageVisibility(false);
		fittingGraphViewModel.ResponseCurves.SetLoudVisibility(false);
		fittingGraphViewModel.ResponseCurves.SetMaxOutputVisibility(false);

		// Soft and loud targets appear when that level is selected for measuring or curves for it
		// already exist. On the review step every target and audiogram element is hidden.
		fittingGraphViewModel.TargetCurves.SetSoftVisibility((this.MeasureSoft || fittingGraphViewModel.CompositeMeasurements.HasAnySoftCurves) && this.State != ReviewStep);
		fittingGraphViewModel.TargetCurves.SetAverageVisibility(this.State != ReviewStep);
		fittingGraphViewModel.TargetCurves.SetLoudVisibility((this.MeasureLoud || fittingGraphViewModel.CompositeMeasurements.HasAnyLoudCurves) && this.State != ReviewStep);

		fittingGraphViewModel.AudiogramCurves.ForceHideAudiogramElements = this.State == ReviewStep;
		// UCL markers are forced visible when SelectedMPOSweepLevel differs from -1 or MPO curves
		// exist, except on the review step.
		fittingGraphViewModel.AudiogramCurves.ForceUCLMarkersVisible = (this.SelectedMPOSweepLevel != -1 || fittingGraphViewModel.CompositeMeasurements.HasAnyMPOCurves) && this.State != ReviewStep;
	}
	#endregion

	#region Event Handlers

	/// <summary>
	/// Acts only when the sender is, by reference, the instrument currently held for its side, so
	/// events from an instrument object no longer in Instruments are ignored. A running aided
	/// measurement is stopped, and the aided state handler then reports it as disconnected or
	/// canceled via IsInstrumentStateValid.
	/// </summary>
	private void AutoRealEarViewModel_SameInstrumentConnectedChanged(object sender, EventArgs e)
	{
		var fi = sender as IFittingInstrument;
		if (fi != null && ReferenceEquals(Instruments[fi.Side], fi))
		{
			AutoRealEarHelper.LogMessage($"AutoRealEarViewModel_SameInstrumentConnectedChanged {fi.Side}");
			if (State == AidedStep && IsAidedMeasurementRunning && _remTool.AidedOperation.CanStop)
			{
				_remTool.AidedOperation.Stop();
			}

			RefreshDisconnectedWatermark(fi.Side);
			// Each command is null-checked because it may not have been created yet, and
			// re-raising CanExecuteChanged makes the buttons re-read the connection state.
			_launchToolCommand?.FireCanExecuteChanged();
			_startCalibrationCommand?.FireCanExecuteChanged();
			_startUnaidedMeasurementCommand?.FireCanExecuteChanged();
			_startAidedMeasurementCommand?.FireCanExecuteChanged();
			_startManualAdjustMeasurementCommand?.FireCanExecuteChanged();
			_targetMatchCommand?.FireCanExecuteChanged();
			_nextCommand?.FireCanExecuteChanged();
			_okCommand?.FireCanExecuteChanged();
		}
	}
	#endregion

	#region Private Helpers

	/// <summary>
	/// A fresh list is built each time, so a reconnected instrument yields an empty array and
	/// clears its watermark. A side that is neither Left nor Right updates neither property.
	/// </summary>
	private void RefreshDisconnectedWatermark(Side side)
	{
		var watermarks = new List<string>();
		RefreshDisconnectedWatermark(Instruments[side], watermarks);
		if (side == Side.Left)
		{
			LeftWatermarks = watermarks.ToArray();
			OnPropertyChanged(nameof(LeftWatermarks));
		}
		else if (side == Side.Right)
		{
			RightWatermarks = watermarks.ToArray();
			OnPropertyChanged(nameof(RightWatermarks));
		}
	}

	private static void RefreshDisconnectedWatermark(IFittingInstrument fi, ICollection<string> watermarks)
	{
		// The disconnected watermark is added only for live or cloud instruments that cannot
		// communicate and are not CROS devices.
		if (fi.Source.IsLiveOrCloud() && !fi.CanCommunicateWithLiveInstrument && fi.CrosDeviceType == CrosDeviceType.None)
		{
			watermarks.Add(UITranslator.GetString(ProFitStringKeys.FittingViews_WatermarkText_Disconnected));
		}
	}

	/// <summary>
	/// All returns true for an empty sequence, so a side with no instruments counts as valid. A
	/// simulated instrument is valid regardless of its connection state.
	/// </summary>
	private bool IsInstrumentStateValid(FittingSide fittingSide)
	{
		return Instruments.ViewFrom(fittingSide).All(fi =>
		{
			var isSimulator = fi.Source == FittingInstrumentSource.Simulated;
			var isReady = fi.CanCommunicateWithLiveInstrument;
			var isInLiveDisconnectedMode = fi.SideCommServices.GetInterface<ISideConnectionStatusServices>().IsInLiveDisconnectedMode;
			return isSimulator || (isReady && !isInLiveDisconnectedMode);
		});
	}

	/// <summary>
	/// Unknown status sets a "connecting" status override and a false success override, and any
	/// other status clears both to null. PropertyChanged is raised for every step's status and
	/// success property so bindings re-read them.
	/// </summary>
	private void RemTool_ConnectionStatusChanged(RemTool sender)
	{
		_beginInvoke.BeginInvoke(new Action(() =>
		{
			// Only Connected counts as connected; Unknown and every other status give false.
			ToolIsConnected = sender.ConnectionStatus == RemToolConnectionStatus.Connected;

			_stepStatusOverride = sender.ConnectionStatus == RemToolConnectionStatus.Unknown ? UITranslator.GetString(ProFitStringKeys.ReMStepStatus_Connecting) : null;
			OnPropertyChanged(nameof(SetupStatus));
			OnPropertyChanged(nameof(CalibrationStatus));
			OnPropertyChanged(nameof(UnaidedStatus));
			OnPropertyChanged(nameof(AidedStatus));
			_stepSuccessfulOverride = sender.ConnectionStatus == RemToolConnectionStatus.Unknown ? false : (bool?) null;
			OnPropertyChanged(nameof(SetupSuccessful));
			OnPropertyChanged(nameof(ProbeTubeCalibrationHasWarning));
			OnPropertyChanged(nameof(UnaidedMeasurementSuccessful));
			OnPropertyChanged(nameof(AidedMeasurementSuccessful));
			OnPropertyChanged(nameof(ManualAdjustMeasurementSuccessful));
		}));
	}

	/// <summary>
	/// An error is processed only when none has been recorded, or when a non-critical one is
	/// followed by a critical one. For example, Warning then Critical shows both, Critical then
	/// anything shows only the first, and Warning then Warning shows only the first.
	/// </summary>
	private void RemTool_ToolError(RemTool sender, RemToolError error)
	{
		_beginInvoke.BeginInvoke(new Action(() =>
		{
			// don't process another error if we've already processed one
			if ((_lastToolError == null) || ((_lastToolError.Type != RemToolErrorType.Critical) && (error.Type == RemToolErrorType.Critical)))
			{
				AutoRealEarHelper.LogMessage($"AutoRealEarViewModel.RemTool_ToolError: Processing error - {error.Type} ({error.Error})");

				_lastToolError = error;
				var stepErrorMessage = GetErrorMessage(error);

				// Only critical errors mark the current step as failed. Non-critical errors just
				// show the message box.
				if (error.Type == RemToolErrorType.Critical)
				{
					HasCriticalError = true;

					if (State == SetupStep)
					{
						// The chained assignment sets both IsSystemPrepared and SetupSuccessful to
						// false.
						IsSystemPrepared = SetupSuccessful = false;
						SetupStatus = stepErrorMessage;
					}
					else if (State == CalibrationStep)
					{
						ProbeTubeCalibrationSuccessful = false;
						ProbeTubeCalibrationHasWarning = true;
						CalibrationStatus = stepErrorMessage;
					}
					else if (State == UnaidedStep)
					{
						UnaidedMeasurementSuccessful = false;
						UnaidedStatus = stepErrorMessage;
					}
					else if (State == AidedStep)
					{
						AidedMeasurementSuccessful = false;
						AidedStatus = stepErrorMessage;
					}
					else if (State == ManualAdjustStep)
					{
						ManualAdjustMeasurementSuccessful = false;
						ManualAdjustStatus = stepErrorMessage;
					}
				}

				// The message box appears for every processed error, critical or not.
				SimpleCustomWpfMessageBox.Show(
					stepErrorMessage,
					UITranslator.GetString(ProFitStringKeys.FittingViews_Generic_ErrorCaption),
					MessageBoxButtons.OK,
					CustomMessageBoxIcon.Error);
			}

		}));
	}

	/// <summary>
	/// Status text is ignored once any tool error is recorded, so the error text in a step's status
	/// is not overwritten. Aided status is copied to ManualAdjustStatus too, and other operation
	/// types are ignored.
	/// </summary>
	private void RemTool_Operation_StatusUpdated(IRemOperation operation)
	{
		_beginInvoke.BeginInvoke(new Action(() =>
		{
			// don't process another status update if we've already encountered an error
			if (_lastToolError == null)
			{
				if (operation.Operation == RemOperationType.Setup)
				{
					SetupStatus = operation.Status;
				}
				else if (operation.Operation == RemOperationType.Calibration)
				{
					this.CalibrationStatus = operation.Status;
				}
				else if (operation.Operation == RemOperationType.UnaidedMeasurement)
				{
					UnaidedStatus = operation.Status;
				}
				else if (operation.Operation == RemOperationType.AidedMeasurement)
				{
					AidedStatus = ManualAdjustStatus = operation.Status;
				}
			}
		}));
	}

	/// <summary>
	/// Only terminal states (Stopped, Complete, Error) are handled. Only Complete marks the system
	/// prepared, but AssetPath is stored for every terminal state.
	/// </summary>
	private void RemTool_LaunchOperation_StateUpdated(IRemOperation operation)
	{
		if (operation.State == RemOperationState.Stopped || operation.State == RemOperationState.Complete || operation.State == RemOperationState.Error)
		{
			// The local function captures operation, so the queued action reads its state and
			// asset path when it runs.
			void OnLaunchFinished()
			{
				IsSystemPrepared = operation.State == RemOperationState.Complete;

				_assetPath = operation.AssetPath;

				if (IsSystemPrepared)
				{
					InitializeTargetsAndResetDataManager();
				}
			}

			_beginInvoke.BeginInvoke(new Action(OnLaunchFinished));
		}
	}

	/// <summary>
	/// For each side given by the iterator, the tool's targets (keyed by input level, then by side)
	/// are flattened into one dictionary for that side. The side's data manager is then started
	/// with them and installed as the graph's target provider, and the tool's input levels are
	/// copied to the graph.
	/// </summary>
	private void InitializeTargetsAndResetDataManager()
	{
		foreach (var fittingSide in CurrentSide.GetSingleDormerex2SideIterator())
		{
			var fittingInstrument = Instruments[fittingSide];
			var currentTargets = new Dictionary<InputLevelCategory, SortedList<int, double>>();
			foreach (var inputLevel in _remTool.Targets)
			{
				// Input levels with no target for this side are left out of currentTargets rather
				// than stored as empty.
				if (inputLevel.Value.TryGetValue(fittingSide, out var targetPoints))
				{
					currentTargets[inputLevel.Key] = targetPoints;
				}
			}
			// Previous measurement data is handed to the tracker only when
			// ContinueWithExistingData is set; otherwise the tracker starts with null.
			fittingInstrument.AutoRealEarMeasurementDataManager.InitializeTracker(_remTool.ModelName, _remTool.InputLevels, currentTargets, _remTool.UsesHighVocalEffortForLoudInput, ContinueWithExistingData ? fittingInstrument.AutoRealEarMeasurementDataManager.GetPreviousAutoRealEarMeasurementDataModel() : null);

			var fittingGraphViewModel = FittingGraphViewModels[fittingSide];
			fittingGraphViewModel.TargetCurves.SetTargetCurveProvider(fittingInstrument.AutoRealEarMeasurementDataManager);
			// Points are refreshed explicitly so the graph redraws from the newly installed
			// provider.
			fittingGraphViewModel.TargetCurves.ForceRefreshPoints();

			foreach (var inputLevelKeyValuePair in _remTool.InputLevels)
			{
				fittingGraphViewModel.InputLevels.SetLevel(inputLevelKeyValuePair.Key, inputLevelKeyValuePair.Value);
			}
		}
	}

	/// <summary>
	/// Stopped and Complete are always processed. Error is processed only when no error is recorded
	/// yet or it raises non-critical to critical, matching RemTool_ToolError. The running flag and
	/// cursor are reset for every terminal state, even when processing is skipped.
	/// </summary>
	private void RemTool_CalibrationOperation_StateUpdated(IRemOperation operation)
	{
		if (operation.State == RemOperationState.Stopped || operation.State == RemOperationState.Complete || operation.State == RemOperationState.Error)
		{
			_beginInvoke.BeginInvoke(new Action(() =>
			{
				// don't process another state update if we've already encountered an error
				if ((_lastToolError == null) || (operation.State != RemOperationState.Error) || ((_lastToolError.Type != RemToolErrorType.Critical) && (operation.Error.Type == RemToolErrorType.Critical)))
				{
					if (operation.State == RemOperationState.Error)
					{
						AutoRealEarHelper.LogMessage($"AutoRealEarViewModel.RemTool_CalibrationOperation_StateUpdated: Processing error - {operation.Error.Type} ({operation.Error.Error})");

						_lastToolError = operation.Error;
						var stepErrorMessage = GetErrorMessage(operation.Error);

						if (operation.Error.Type == RemToolErrorType.Critical)
						{
							HasCriticalError = true;
							CalibrationStatus = stepErrorMessage;
						}
						else
						{
							// For a non-critical error the status line shows a capability-specific
							// summary, while the message box below still shows the full error
							// text.
							CalibrationStatus = _remTool.CalibrationCapability == RemToolCalibrationCapability.Verification ? 
								UITranslator.GetString(ProFitStringKeys.REMStatus_CalibrationMissingSourceAssets) : 
								UITranslator.GetString(ProFitStringKeys.ReMStatus_CalibrationFailed);
						}

						SimpleCustomWpfMessageBox.Show(
							stepErrorMessage,
							UITranslator.GetString(ProFitStringKeys.FittingViews_Generic_ErrorCaption),
							MessageBoxButtons.OK,
							CustomMessageBoxIcon.Error);
					}
					else if (operation.State == RemOperationState.Stopped)
					{
						CalibrationStatus = UITranslator.GetString(ProFitStringKeys.ReMStatus_CalibrationCanceled);
					}
					else
					{
						if (_remTool.CalibrationCapability == RemToolCalibrationCapability.Verification)
						{
							CalibrationStatus = UITranslator.GetString(ProFitStringKeys.REMStatus_CalibrationVerificationSucceeeded);
						}
						else
						{
							CalibrationStatus = UITranslator.GetString(ProFitStringKeys.ReMStatus_CalibrationSucceeded);
						}
					}

					// Example: a Warning error with a capability other than Verification gives
					// HasWarning true and Successful true. The same error under Verification gives
					// Successful false, and Stopped gives HasWarning true and Successful false.
					ProbeTubeCalibrationHasWarning = operation.State != RemOperationState.Complete;
					ProbeTubeCalibrationSuccessful = operation.State == RemOperationState.Complete || (operation.State == RemOperationState.Error && 
						operation.Error.Type == RemToolErrorType.Warning && _remTool.CalibrationCapability != RemToolCalibrationCapability.Verification);
				}

				IsProbeTubeCalibrationRunning = false;
				ApplicationCursorManager.RestoreFromCursor(ApplicationCursorManager.CurrentCursor);
			}));
		}
	}

	/// <summary>
	/// Same gate as calibration, but HasCriticalError is assigned directly, so a non-critical error
	/// sets it to false. MaxLevelExceeded shows a "canceled" status while the message box carries
	/// the exceeded level.
	/// </summary>
	private void RemTool_UnaidedOperation_StateUpdated(IRemOperation operation)
	{
		if (operation.State == RemOperationState.Stopped || operation.State == RemOperationState.Complete || operation.State == RemOperationState.Error)
		{
			_beginInvoke.BeginInvoke(new Action(() =>
			{
				// don't process another state update if we've already encountered an error
				if ((_lastToolError == null) || (operation.State != RemOperationState.Error) || ((_lastToolError.Type != RemToolErrorType.Critical) && (operation.Error.Type == RemToolErrorType.Critical)))
				{
					if (operation.State == RemOperationState.Error)
					{
						AutoRealEarHelper.LogMessage($"AutoRealEarViewModel.RemTool_UnaidedOperation_StateUpdated: Processing error - {operation.Error.Type} ({operation.Error.Error})");

						_lastToolError = operation.Error;
						var stepErrorMessage = GetErrorMessage(operation.Error);
						HasCriticalError = operation.Error.Type == RemToolErrorType.Critical;
						if (operation.Error.Type != RemToolErrorType.MaxLevelExceeded)
						{
							UnaidedStatus = stepErrorMessage;
						}
						else
						{
							UnaidedStatus = UITranslator.GetString(ProFitStringKeys.FittingViews_ReM_MeasurementCanceledStatus);
						}

						SimpleCustomWpfMessageBox.Show(
							stepErrorMessage,
							UITranslator.GetString(ProFitStringKeys.FittingViews_Generic_ErrorCaption),
							MessageBoxButtons.OK,
							CustomMessageBoxIcon.Error);
					}
					else if (operation.State == RemOperationState.Stopped)
					{
						UnaidedStatus = UITranslator.GetString(ProFitStringKeys.FittingViews_ReM_MeasurementCanceledStatus);
					}
					else
					{
						// When measurements are applied to the aids and ProcessREUGCurves
						// succeeds, the unaided operation is reset and started again. The early
						// returns skip the success flag, running-flag reset and cursor restore, so
						// IsUnaidedMeasurementRunning keeps its current value.
						if (this.ApplyMeasurementsToAids)
						{
							var success = ProcessREUGCurves();
							if (HasCriticalError)
							{
								return;
							}

							if (success)
							{
								_remTool.UnaidedOperation.Reset();
								_remTool.UnaidedOperation.Start();
								return;
							}
						}

						// Reached when measurements are not applied or ProcessREUGCurves returned
						// false without a critical error.
						UnaidedStatus = UITranslator.GetString(ProFitStringKeys.FittingViews_ReM_MeasurementCompletedStatus);
					}

					// Only Complete counts as success; Stopped and Error both set false.
					UnaidedMeasurementSuccessful = operation.State == RemOperationState.Complete;
				}

				IsUnaidedMeasurementRunning = false;
				ApplicationCursorManager.RestoreFromCursor(ApplicationCursorManager.CurrentCursor);
			}));
		}
	}

	/// <summary>
	/// Aided and manual-adjust share one operation, so both status properties get the same text
	/// except on completion. The success flag goes only to whichever of the two steps is current.
	/// </summary>
	private void RemTool_AidedOperation_StateUpdated(IRemOperation operation)
	{
		if (operation.State == RemOperationState.Stopped || operation.State == RemOperationState.Complete || operation.State == RemOperationState.Error)
		{
			_beginInvoke.BeginInvoke(new Action(() =>
			{
				// don't process another state update if we've already encountered an error
				if ((_lastToolError == null) || (operation.State != RemOperationState.Error) || ((_lastToolError.Type != RemToolErrorType.Critical) && (operation.Error.Type == RemToolErrorType.Critical)))
				{
					if (operation.State == RemOperationState.Error)
					{
						AutoRealEarHelper.LogMessage($"AutoRealEarViewModel.RemTool_AidedOperation_StateUpdated: Processing error - {operation.Error.Type} ({operation.Error.Error})");

						_lastToolError = operation.Error;
						var stepErrorMessage = GetErrorMessage(operation.Error);
						HasCriticalError = operation.Error.Type == RemToolErrorType.Critical;
						if (operation.Error.Type != RemToolErrorType.MaxLevelExceeded)
						{
							AidedStatus = ManualAdjustStatus = stepErrorMessage;
						}
						else
						{
							AidedStatus = ManualAdjustStatus = UITranslator.GetString(ProFitStringKeys.FittingViews_ReM_MeasurementCanceledStatus);
						}

						SimpleCustomWpfMessageBox.Show(
							stepErrorMessage,
							UITranslator.GetString(ProFitStringKeys.FittingViews_Generic_ErrorCaption),
							MessageBoxButtons.OK,
							CustomMessageBoxIcon.Error);
					}
					else if (operation.State == RemOperationState.Stopped)
					{
						// A stop caused by the instrument disconnecting leaves the side invalid,
						// so it is reported as disconnected rather than canceled.
						if (IsInstrumentStateValid(REMTargetMatchSide))
						{
							AidedStatus = ManualAdjustStatus = UITranslator.GetString(ProFitStringKeys.FittingViews_ReM_MeasurementCanceledStatus);
						}
						else
						{
							AidedStatus = ManualAdjustStatus = UITranslator.GetString(ProFitStringKeys.FittingViews_ReM_MeasurementDisconnectedStatus);
						}
					}
					else
					{
						AidedStatus = UITranslator.GetString(ProFitStringKeys.FittingViews_ReM_MeasurementCompletedStatus);
						ManualAdjustStatus = ContinueWithExistingData ? UITranslator.GetString(ProFitStringKeys.FittingViews_ReM_MeasurementManualAdjustInfoPriorDataPresentStatus) : 
								UITranslator.GetString(ProFitStringKeys.FittingViews_ReM_MeasurementManualAdjustInfoStatus);
						// On completion, for each target-match side, saved data is written only
						// when measurements are applied to the aids, and the L65 speech region is
						// shown on the graph in every case.
						foreach (var fittingSide in REMTargetMatchSide.GetSingleDormerex2SideIterator())
						{
							if (this.ApplyMeasurementsToAids)
							{
								// The ?[] index passes null for a side when the whole dictionary
								// is null.
								Instruments[fittingSide].AutoRealEarMeasurementDataManager.SaveMeasurementDataAfterSecondMeasurement(_measuredResponsesAfterSecondMeasurement?[fittingSide], _speechRegionsAfterSecondMeasurement?[fittingSide]);
								Instruments[fittingSide].AutoRealEarMeasurementDataManager.SaveMeasurementDataAfterManualAdjustValidationMeasurement(_measuredResponsesAfterManualAdjustments?[fittingSide], _speechRegionsAfterManualAdjustments?[fittingSide]);
							}
							FittingGraphViewModels[fittingSide].CompositeMeasurements.ShowSpeechRegion(InputLevelCategory.L65);
						}
					}

					var success = operation.State == RemOperationState.Complete;
					if (State == AidedStep)
					{
						AidedMeasurementSuccessful = success;
					}

					if (this.State == ManualAdjustStep)
					{
						this.ManualAdjustMeasurementSuccessful = success;
					}
				}

				IsAidedMeasurementRunning = false;
				ApplicationCursorManager.RestoreFromCursor(ApplicationCursorManager.CurrentCursor);
			}));
		}
	}

	/// <summary>
	/// Message priority: a critical error after the system is prepared gets one fixed text, then
	/// MaxLevelExceeded gets a formatted level message, then every other error gets a step-specific
	/// prefix joined with the tool's own text. An unrecognised state uses an empty prefix.
	/// </summary>
	private string GetErrorMessage(RemToolError error)
	{
		if (error.Type == RemToolErrorType.Critical && IsSystemPrepared)
		{
			return UITranslator.GetString(ProFitStringKeys.ReM_ToolErrorCriticalWithoutMeasurements);
		}

		if (error.Type == RemToolErrorType.MaxLevelExceeded)
		{
			// The cast requires Data to hold a boxed int. For example, 95 becomes "95" plus the
			// translated dB unit and is inserted into the canceled-text format string.
			var userValueInt = (int)error.Data;
			var unitsString = userValueInt.ToString(CultureInfo.InvariantCulture) + " " + UITranslator.GetString(ProFitStringKeys.Common_String_DB);
			var message = UITranslator.GetString(ProFitStringKeys.FittingViews_ReM_MeasurementCanceledText);
			return string.Format(CultureInfo.InvariantCulture, message, unitsString);
		}

		string baseErrorMessage;
		switch (this.State)
		{
			case SetupStep:
				baseErrorMessage = UITranslator.GetString(ProFitStringKeys.ReM_SetupStepErrorInspire);
				break;

			case CalibrationStep:
				baseErrorMessage = UITranslator.GetString(ProFitStringKeys.ReM_CalibrationStepErrorInspire);
				break;

			case UnaidedStep:
			case AidedStep:
			case ManualAdjustStep:
				baseErrorMessage = UITranslator.GetString(ProFitStringKeys.ReM_MeasurementStepErrorInspire);
				break;

			default:
				baseErrorMessage = string.Empty;
				break;
		}

		return AutoRealEarHelper.CombineInspireAndToolMessage(baseErrorMessage, error.Error);
	}

	/// <summary>
	/// The calibration curve for a side replaces the previous one. Sides other than Right and Left
	/// are ignored.
	/// </summary>
	private void RemTool_CalibrationOperation_DataReceived(IRemCalibrationOperation sender, FittingSide side, SortedList<int, double> dataPoints)
	{
		_beginInvoke.BeginInvoke(new Action(() =>
		{
			if (side == FittingSide.Right)
			{
				RightProbeTubeCalibrationPoints = dataPoints;
			}
			else if (side == FittingSide.Left)
			{
				LeftProbeTubeCalibrationPoints = dataPoints;
			}
		}));
	}

	/// <summary>
	/// Only side and dataPoints are used: each call replaces that side's whole unaided curve, and
	/// the level and speech-region arguments are ignored.
	/// </summary>
	private void RemTool_UnaidedOperation_DataReceived(IRemOperation operation, FittingSide side, SortedList<int, double> dataPoints, int inputLevel, MeasurementType measurementType, InputLevelCategory level = InputLevelCategory.L65, SortedList<int, double> speechRegionLower = null, SortedList<int, double> speechRegionUpper = null)
	{
		_beginInvoke.BeginInvoke(new Action(() =>
		{
			if (side == FittingSide.Right)
			{
				RightUnaidedPoints = dataPoints;
			}
			else if (side == FittingSide.Left)
			{
				LeftUnaidedPoints = dataPoints;
			}
		}));
	}

	/// <summary>
	/// Unlike unaided data, aided data is passed in full to that side's composite measurements,
	/// which keep curves per measurement type and level.
	/// </summary>
	private void RemTool_AidedOperation_DataReceived(IRemOperation operation, FittingSide side, SortedList<int, double> dataPoints, int inputLevel, MeasurementType measurementType, InputLevelCategory level = InputLevelCategory.L65, SortedList<int, double> speechRegionLower = null, SortedList<int, double> speechRegionUpper = null)
	{
		_beginInvoke.BeginInvoke(new Action(() =>
		{
			FittingGraphViewModels[side].CompositeMeasurements.ProcessMeasurementData(measurementType, level, inputLevel, dataPoints, speechRegionLower, speechRegionUpper);
		}));
	}
	#endregion
}
