/*
 * Runs AutoFit for one or both hearing instruments: it checks transducer sensitivities, runs the
 * TalnoMex calibration, turns measurement results into acoustic model updates, and target matches.
 * The public run call goes through one shared task, so only one run is active at a time. It then
 * drops disconnected sides and wraps the work in a tinnitus pause, a data tracking transaction and
 * an undo transaction. Each step reports a per-side result of continue, stop or roll back. A
 * rollback restores snapshots of the result cache and the acoustic model spectra and rolls back
 * the undo transaction. TryBindToInstrument fills the per-side state that the later steps read by
 * side.
 */
using ProFit.DataTracking;
using ProFit.Framework.Communications.FittingInterfacesAndTypes;
using ProFit.Framework.Configuration;
using ProFit.Framework.Undo;
using PRINOZO.Common.Logging;
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Utils;
using PRINOZO.VirtualFitting.Services.AcousticModelOptimization.AcousticModelOptimizationV3;
using PRINOZO.VirtualFitting.Services.Framework;
using PRINOZO.VirtualFitting.Features.MeasuredRealEarData;
using ProFit.Framework.Components;
using ProFit.Application.FittingLogicCore.EventTransactions;
using ProFit.Application.FittingLogicCore.LongRunningProcess;
using ProFit.Application.FittingLogicCore.Managers;
using ProFit.Application.FittingLogicCore.Managers.Tinnitus;
using ProFit.Resources.GlobalResources;


namespace ProFit.Application.FittingLogicCore.AutoFit
{
	/// <summary>
	/// Contains main implementation of Autofit Service.
	/// </summary>
	public class AdaptedAutofitImplementation : IAutoFitImplementation
	{
		/// <summary>
		/// One simulated result builder per side, built in the constructor from the feedback
		/// canceller manager's simulated settings; used only when the instrument pair is simulated.
		/// </summary>
		private readonly IReadOnlyPair<AutoFitSimulatedResultBuilder> _simulatedResultProviders;

		private readonly FeedbackCancellerInitializationManager _fbcManager;
		private readonly IFittingServices _fittingServices;
		private readonly IBinauralEventTransactionManager _transactionManager;
		private readonly ProFit.Framework.Components.IBasicLog _logger;

		private readonly IPair<IAcousticModelOptimizationV3SubFeature> _autofitSubfeatures =
			new Pair<IAcousticModelOptimizationV3SubFeature>();

		private readonly IPair<IMeasuredRealEarDataFeature> _measuredRealEarDataFeatures =
			new Pair<IMeasuredRealEarDataFeature>();

		/// <summary>
		/// Taken from the global fitting data here, then refreshed at the start of every
		/// transactional run, so the undo transaction targets whichever manager is current at that
		/// moment.
		/// </summary>
		private IUndoManager _undoManager = GlobalFittingData.Instance.UndoMgr;

		/// <summary>
		/// These per-side managers are filled by TryBindToInstrument and read by side during runs.
		/// </summary>
		private readonly Pair<ReceiverChangeSideManager> _receiverManagers = new Pair<ReceiverChangeSideManager>();
		private readonly IPair<AcousticModelUpdateDataManager> _dataManagers = new Pair<AcousticModelUpdateDataManager>();
		private readonly Pair<ITinnitusPlayPauseSideManager> _tinnitusPlayPauseManagers = new Pair<ITinnitusPlayPauseSideManager>();
		private readonly IPair<IFittingInstrument> _instruments = new Pair<IFittingInstrument>();

		/// <summary>
		/// Guards the check-and-start of _reentranceTask, so two concurrent callers cannot both
		/// start a run.
		/// </summary>
		private readonly object _lock = new();
		/// <summary>
		/// When false, ProcessAutoFitResults ignores the anomaly checks and always updates the
		/// acoustic model; a setting that is missing or not true counts as false through the ==
		/// true comparison.
		/// </summary>
		private readonly bool _autoFitDetectionFlagsCancelModelUpdates;

		/// <summary>
		/// Per-side baseline of anomaly flags passed to AdaptedAutofitAnomalies; set to an empty
		/// flag set on binding and to null when a side is unbound, and later read with .Value.
		/// </summary>
		private IPair<AutoFitAnomalyFlags?> _previouslySeenFlags = new Pair<AutoFitAnomalyFlags?>();
		/// <summary>
		/// The run in progress, if any; its own continuation clears it when the run ends.
		/// </summary>
		private Task _reentranceTask;


		/// <summary>
		/// Holds the sides of the active run, or None between runs; TryCancelTalnomex cancels
		/// exactly these sides.
		/// </summary>
		public FittingSide RunningOnSide { get; private set; } = FittingSide.None;


		public AdaptedAutofitImplementation(FeedbackCancellerInitializationManager fbcManager, IBinauralEventTransactionManager transactionManager, IFittingServices fittingServices)
		{
			_fbcManager = fbcManager.ThrowIfNull();
			_fittingServices = fittingServices.ThrowIfNull();
			_transactionManager = transactionManager.ThrowIfNull();

			_simulatedResultProviders = Pair.Create(side => new AutoFitSimulatedResultBuilder(fbcManager.SimulatedFbcSettings[side]));

			_autoFitDetectionFlagsCancelModelUpdates = AppConfigSettings.GetAppSettingBool("AutoFitDetectionFlagsCancelModelUpdates") == true;

			_logger = BasicLogManager.GetLogger(typeof(AdaptedAutofitImplementation));
		}


		public FittingSide SupportedSides => _instruments.SupportedSide;

		public bool TryBindToInstrument(IFittingInstrument fi, Side side, out IMeasuredRealEarDataFeature parentFeature, out IAcousticModelOptimizationV3SubFeature subFeature)
		{
			if (!AutoFitHelpers.DoesInstrumentSupportAutoFit(fi))
			{
				_instruments[side] = null;
				parentFeature = null;
				subFeature = null;

				_autofitSubfeatures[side] = null;
				_previouslySeenFlags[side] = null;
				_dataManagers[side] = null;
				_tinnitusPlayPauseManagers[side] = null;

				return false;
			}

			_instruments[side] = fi;
			parentFeature = fi.VirtualHearingAid.GetComponent<IMeasuredRealEarDataFeature>();
			// The cast requires the sub-feature to implement the V3 interface; any other type
			// throws InvalidCastException.
			subFeature = (IAcousticModelOptimizationV3SubFeature)parentFeature.AcousticModelOptimizationSubFeature;

			_measuredRealEarDataFeatures[side] = parentFeature;
			_autofitSubfeatures[side] = subFeature;
			_previouslySeenFlags[side] = new AutoFitAnomalyFlags();
			_dataManagers[side] = fi.AcousticOptionSideManager.AcousticModelUpdateManager;
			_receiverManagers[side] = fi.ReceiverChangeSideManager;
			_tinnitusPlayPauseManagers[side] = fi.TinnitusManager.TinnitusPlayPauseManager;

			return true;
		}

		/// <summary>
		/// Clears measured data and resets the result to NotRun on each bound side within
		/// runOnSide, inside one undoable transaction and one batched cache-event transaction, then
		/// records a usage tracking entry.
		/// </summary>
		public void ClearAutoFit(FittingSide runOnSide, IAutoFitResultCache resultCache)
		{
			_logger.Info($"Clearing AutoFit data on sides: {runOnSide}.");

			var transactionContext =
				new EventTransactionContext(TransactionType.AllExceptSessionNotes)
				{
					UndoText = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.UndoAcousticOptionAutoFitMeasureReset)
				};
			using(_transactionManager.CreateTransactionOnSide(transactionContext, runOnSide))
			using(resultCache.CreateEventAggregateTransaction())
			{
				// Captured before the loop changes any result, so tracking reports which sides had
				// AutoFit enabled when the clear was requested.
				FittingSide fittingSide = resultCache.AutoFitEnabledSide;
				_autofitSubfeatures.ViewFrom(runOnSide).ForEachSide((subFeature, side) =>
				{
					subFeature.ClearAllMeasuredData();
					resultCache.SafeUpdateSide(side, result => result with { State = AutoFitState.NotRun });
					_logger.Info($"Cleared AutoFit data on side: {side}.");
				});

				TrackData.TrackAutoFitClearMeasurement(new TrackData.AutoFitClearTrackingData()
				{
					EnabledSide = fittingSide,
					ClearOnSide = runOnSide,
				});
			}
		}

		/// <summary>
		/// A call made while a run is still active gets the existing task, and its own arguments
		/// are ignored. Unwrap returns a task that completes, faults or cancels exactly as the
		/// inner run does.
		/// </summary>
		public Task RunAutoFitOnSideAsync(FittingSide runOnSide, AutoFitOperation autoFitOperation, IAutoFitResultCache resultCache, IAutoFitUiMediator uiMediator, CancellationToken token)
		{
			lock(_lock)
			{
				if(_reentranceTask is not null && !_reentranceTask.IsCompleted)
				{
					return _reentranceTask;
				}

				// ExecuteSynchronously clears the field on the completing thread. If the run
				// finishes synchronously, the field is then given an already completed task, which
				// the IsCompleted check above treats as idle.
				_reentranceTask = DoAutoFitOnConnectedSidesAsync(runOnSide, autoFitOperation, resultCache, uiMediator, token)
					.ContinueWith(t => { _reentranceTask = null; return t; }, TaskContinuationOptions.ExecuteSynchronously).Unwrap();

				return _reentranceTask;
			}
		}

		/// <summary>
		/// Stops before any work if the sensitivity check says to abort. Otherwise it runs only on
		/// the requested sides that GetConnectedSides did not return, and marks the returned sides
		/// as disconnected both before and after the run.
		/// </summary>
		private async Task DoAutoFitOnConnectedSidesAsync(FittingSide runOnSide, AutoFitOperation autoFitOperation, IAutoFitResultCache resultCache, IAutoFitUiMediator uiMediator, CancellationToken token)
		{
			if(CheckForInvalidTransducerSensitivities(runOnSide, uiMediator))
			{
				return;
			}

			FittingSide connectedSides = await GetConnectedSides(runOnSide);
			// The returned set is treated as sides to exclude. For runOnSide Binaural and a
			// returned Left, only Right runs and Left's result is marked disconnected.
			FittingSide sidesToRunAutofitOn = runOnSide.Intersect(connectedSides.Inverse());
			resultCache.SafeUpdateSides(connectedSides, (result, _) => result.OnDisconnectedDuringOperation());
			
			// Only run the TalnoMex portion of autofit if there are valid and connected sides to run it on.
			if (sidesToRunAutofitOn != FittingSide.None)
			{
				await DoAutoFitOnSideTransactionAsync(sidesToRunAutofitOn, autoFitOperation, resultCache, uiMediator, token);
				// Queried again after the run, so sides that dropped during it are marked too.
				connectedSides = await GetConnectedSides(runOnSide);
			}

			resultCache.SafeUpdateSides(connectedSides, (result, _) => result.OnDisconnectedDuringOperation());
		}

		/// <summary>
		/// Runs the inner operation with tinnitus paused and with a TalnoMex data tracking
		/// transaction and an undo transaction open. If any side asks for rollback or the run
		/// throws, the undo transaction is rolled back and the pre-run snapshots are restored.
		/// Otherwise the undo stacks are cleared and usage data is tracked.
		/// </summary>
		private async Task DoAutoFitOnSideTransactionAsync(FittingSide runOnSide, AutoFitOperation autoFitOperation, IAutoFitResultCache resultCache, IAutoFitUiMediator uiMediator, CancellationToken cancelToken)
		{
			// Taken before any step changes state, so a rollback can restore each side's earlier
			// result and acoustic model spectra from the matching data manager.
			IPair<MonauralAutoFitOperationSessionData> rollbackOperationData = Pair.Create(side =>
			{
				var previousState = resultCache.GetSideInfo(side);
				var manager = _dataManagers[side];
				return MonauralAutoFitOperationSessionData.CreateFromResult(previousState, manager);
			});

			AutoFitSubOpResult operationResult = AutoFitSubOpResult.Continue;
			try
			{
				await using var tinnitusTransaction = await _tinnitusPlayPauseManagers.GetTinnitusPauseTransactionAsync(runOnSide);
				// CancellationToken.None keeps the tracking transaction independent of the
				// caller's cancel token.
				using var dataTransaction = _fbcManager.Subroutines.CreateTalnomexDataTrackingTransaction(runOnSide, CancellationToken.None);

				_undoManager = GlobalFittingData.Instance.UndoMgr;
				var undoTransactionText = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.UndoAcousticOptionAutoFitMeasureTargetMatch);
				_undoManager.UndoTransactionBegin(undoTransactionText);
				try
				{
					var results = await InternalRunAutoFitOnSideAsync(runOnSide, autoFitOperation, resultCache, uiMediator, cancelToken);
					// One side needing rollback is enough to roll back the whole operation on both
					// sides.
					operationResult = results.Any(r => r == AutoFitSubOpResult.NeedsRollback) ? AutoFitSubOpResult.NeedsRollback : AutoFitSubOpResult.Continue;
				}
				catch(Exception ex)
				{
					_logger.Error("Unexpected error encountered in Auto Fit operation.", ex);
					uiMediator.AlertUnexpectedException();
					operationResult = AutoFitSubOpResult.NeedsRollback;
				}
				finally
				{
					if(operationResult == AutoFitSubOpResult.NeedsRollback)
						_undoManager.UndoTransactionRollBack();
					else
						_undoManager.UndoTransactionEnd(undoTransactionText);
				}
			}
			finally
			{
				if(operationResult is AutoFitSubOpResult.NeedsRollback)
				{
					resultCache.SafeUpdateSides(rollbackOperationData.SupportedSide, (result, side) => rollbackOperationData[side].ApplyToResult(result));
					// The cache is restored first, then each snapshotted side's spectra are
					// written back into that side's data manager.
					rollbackOperationData.ForEachSide((data, side) => data.AcousticModelSpectra.ApplyToManager(_dataManagers[side], isFromRetrievedSession: false));
				}
				else
				{
					// After a committed run the undo and redo stacks are emptied, so neither this
					// AutoFit transaction nor earlier entries can be undone afterwards.
					_undoManager.ClearStacks();

					// Usage tracking is skipped for target-match-only runs. The record holds the
					// per-side anomaly flags, the post-run correction curves for enabled sides,
					// and the receiver sensitivities.
					if (autoFitOperation != AutoFitOperation.TargetMatch)
					{
						var afOperationTrackingData = new TrackData.AutoFitOperationTrackingData()
						{
							OperationSide = runOnSide,
							OperationString = autoFitOperation switch
							{
								AutoFitOperation.Calibrate => "Measure Only",
								AutoFitOperation.TargetMatch => "Target Match",
								AutoFitOperation.CalibrateAndTargetMatch => "Measure and Target Match",
								_ => throw new ArgumentOutOfRangeException(nameof(autoFitOperation), $"{autoFitOperation}: out of range"),
							},
							WearDetectionFlaggedSide = resultCache.AnomalyInfo.GetTrueSide(a => a.FoundAnomalyFlags.HasFlag(AutoFitAnomalyFlags.WearDetection)),
							LeakDetectionFlaggedSide = resultCache.AnomalyInfo.GetTrueSide(a => a.FoundAnomalyFlags.HasFlag(AutoFitAnomalyFlags.LeakDetection)),
							UnreliableMeasurementFlaggedSide = resultCache.AnomalyInfo.GetTrueSide(a => a.FoundAnomalyFlags.HasFlag(AutoFitAnomalyFlags.UnreliableMeasurement)),
							CurvesData = _measuredRealEarDataFeatures.ViewFrom(resultCache.AutoFitEnabledSide)
								.Convert(new SideConverter<IMeasuredRealEarDataFeature, TrackData.AutoFitCurvesData>((feature, side) => new TrackData.AutoFitCurvesData
								{
									// Write the post autofit curve data to (usage) tracking table.
									RealEarCouplerDifferenceInsert = feature.RealEarCouplerDifferenceInsert,
									ResidualCavityCorrection = feature.ResidualCavityCorrection,
									VentInCorrection = feature.VentInCorrection,
									VentOutCorrection = feature.VentOutCorrection,
								})),
							ReceiverSensitivity = _receiverManagers.Convert(manager => manager.ResistiveIDReceiver?.ReceiverSensitivity),
						};
						TrackData.TrackAutoFitOperationData(afOperationTrackingData);
					}
				}
			}
		}

		/// <summary>
		/// Runs calibration and then target match, as the operation flags ask. The calibration
		/// results decide which sides target match and auto adjustment run on. Any exception turns
		/// every side of runOnSide into NeedsRollback, and every exit marks the operation completed
		/// in the cache.
		/// </summary>
		private async Task<IReadOnlyPair<AutoFitSubOpResult?>> InternalRunAutoFitOnSideAsync(FittingSide runOnSide, AutoFitOperation autoFitOperation, IAutoFitResultCache resultCache, IAutoFitUiMediator uiMediator, CancellationToken cancelToken)
		{
			// While this is set, TryCancelTalnomex uses it to know which sides to cancel. The finally
			// block resets it to None.
			RunningOnSide = runOnSide;

			try
			{
				_logger.Info($"Running AutoFit on side: {runOnSide} with operation: {autoFitOperation}");

				// Starts as Continue so that a target-match-only run goes ahead on all requested
				// sides.
				IReadOnlyPair<AutoFitSubOpResult?> opResult = Pair.CreateWithSides<AutoFitSubOpResult?>(runOnSide, _ => AutoFitSubOpResult.Continue);

				if(autoFitOperation.HasFlag(AutoFitOperation.Calibrate))
				{
					var calibrationTransactionSession =
						new EventTransactionContext(TransactionType.AllExceptSessionNotes);
					using(_transactionManager.CreateTransactionOnSide(calibrationTransactionSession, runOnSide))
						opResult = await DoCalibrationOperationAsync(runOnSide, resultCache, uiMediator, cancelToken);
				}

				// if the above subroutines were interrupted and are completed portions should be rolled back
				FittingSide processOnSide = opResult.GetTrueSide(r => r == AutoFitSubOpResult.Continue);

				if(processOnSide != FittingSide.None && autoFitOperation.HasFlag(AutoFitOperation.TargetMatch))
				{
					// All sides are written, so sides outside runOnSide show no running
					// subroutine.
					resultCache.SafeUpdateSides(FittingSide.Binaural, (result, side) =>
						result with { RunningSubroutine = runOnSide.IsSideIncluded(side) ? AutoFitSubroutineType.TargetMatch : AutoFitSubroutineType.None });

					// Let WPF render the above. This runs on the UI thread. A call to Task.Delay() would,
					// ironically, block UI rendering fairly egregiously. 
					// This should be deferred until after WPF advances the event loop. 
					System.Windows.Application.Current.Dispatcher.Invoke(() => { }, DispatcherPriority.ApplicationIdle);

					// There is no need for a long running process manager for target match.
					// Currently, manufacturing fixture and side timeout tests expect that
					// this will complete into completion (IsComplete for synchronous commands)
					// OR less than a second. 
					var transactionContext =
						new EventTransactionContext(TransactionType.AllExceptSessionNotes);
					using(_transactionManager.CreateTransactionOnSide(transactionContext, runOnSide))
						DoTargetMatchForAutoFit(processOnSide, resultCache);

					// Applied to every side of runOnSide, not only to processOnSide.
					resultCache.SafeUpdateSides(runOnSide, (lastResult, side) => 
						lastResult with { TargetMatchCompleted = true });
				}

				// Scheduling nested adjustments are safe from this thread, if the UI thread isn't considered.
				if(autoFitOperation.HasFlag(AutoFitOperation.Calibrate))
					_fbcManager.Subroutines.AutoAdjustIfNecessary(processOnSide);

				return opResult;
			}
			catch(Exception ex)
			{
				_logger.Error($"An error occurred while running AutoFit on side {runOnSide}", ex);
				uiMediator.AlertUnexpectedException();
				return Pair.CreateWithSides<AutoFitSubOpResult?>(runOnSide, _ => AutoFitSubOpResult.NeedsRollback);
			}
			finally
			{
				// Runs on success, on a handled failure and on rollback alike, before
				// RunningOnSide is reset.
				resultCache.SafeUpdateSides(runOnSide, (result, side) => result.OnOperationCompleted());

				RunningOnSide = FittingSide.None;
			}
		}

		/// <summary>
		/// Returns true when the run should be aborted. A side with no resistive-ID receiver counts
		/// as invalid for both checks. Only invalid sides within runOnSide lead to the query, and
		/// the run goes ahead if the mediator returns true. Example: Left is invalid and runOnSide
		/// is Right, so there is no overlap and the method returns false without asking.
		/// </summary>
		private bool CheckForInvalidTransducerSensitivities(FittingSide runOnSide, IAutoFitUiMediator uiMediator)
		{
			// No need to check if transducer sensitivities are valid for simulated FCPs.
			if(FittingInstrumentUtils.IsInstrumentPairSimulated(_instruments))
			{
				return false;
			}

			FittingSide invalidReceiverSensitivity = _receiverManagers.GetTrueSide(manager => manager.ResistiveIDReceiver is not null
				? !TransducerSensitivityValidationUtility.IsReceiverSensitivityValid(manager.ResistiveIDReceiver.ReceiverSensitivity, manager.AdjustmentMatrix)
				: true);
			FittingSide invalidInwardFacingMicSensitivity = _receiverManagers.GetTrueSide(manager => manager.ResistiveIDReceiver is not null
				? !TransducerSensitivityValidationUtility.IsInwardFacingMicrophoneSensitivityValid(manager.ResistiveIDReceiver.InwardFacingMicrophoneSensitivity, manager.AdjustmentMatrix)
				: true);

			if(invalidReceiverSensitivity.HasOverlap(runOnSide) || invalidInwardFacingMicSensitivity.HasOverlap(runOnSide))
			{
				_logger.Warn($"Invalid Transducer Sensitivities detected on sides: {invalidReceiverSensitivity} (Receiver), {invalidInwardFacingMicSensitivity} (Inward Facing Microphone).");
				// Joins both invalid sets and limits them to the run. A receiver invalid on Left
				// and a microphone invalid on Right, with runOnSide Binaural, report both sides.
				var invalidSensitivitiesOnRunSide = invalidReceiverSensitivity.AddSide(invalidInwardFacingMicSensitivity).Intersect(runOnSide);

				return !uiMediator.AlertAndQueryInvalidTransducerSensitivities(invalidSensitivitiesOnRunSide);
			}

			return false;
		}

		/// <summary>
		/// Builds per-side results for runOnSide. For a simulated pair, the mediator may first
		/// update the simulated settings. Each builder is then wrapped in a simulated service and
		/// asked for a result with no device-specific sensitivity. Live instruments use their own
		/// service and pass the receiver sensitivity, or null without a resistive-ID receiver.
		/// </summary>
		public IReadOnlyPair<AutoFitResult> GenerateAutoFitResults(FittingSide runOnSide, IAutoFitUiMediator uiMediator)
		{
			if (FittingInstrumentUtils.IsInstrumentPairSimulated(_instruments))
			{
				uiMediator?.UpdateSimulatedAutoFitSettings(_simulatedResultProviders, runOnSide);
				return _simulatedResultProviders
					.ViewFrom(runOnSide)
					.Convert(new SideConverter<AutoFitSimulatedResultBuilder, IAcousticModelOptimizationV3Service>((builder, side) => new SimulatedAcousticModelOptimizationV3Service(builder, _instruments[side])))
					.Convert(GenerateResultSimulated);
			}

			return _instruments.ViewFrom(runOnSide)
				.Convert(GetLiveService)
				.Convert((service, side) => service.GenerateAutoFitResult(_receiverManagers[side].ResistiveIDReceiver?.ReceiverSensitivity));

			IAcousticModelOptimizationV3Service GetLiveService(IFittingInstrument fi) =>
				fi.VirtualHearingAid.GetComponent<IAcousticModelOptimizationV3Service>();

			AutoFitResult GenerateResultSimulated(IAcousticModelOptimizationV3Service service) =>
				service.GenerateAutoFitResult(deviceSpecificReceiverSensitivity: null);
		}

		/// <summary>
		/// Compares each result's anomaly flags with that side's baseline and applies the results
		/// to the sub-features in one transaction. The update decision is shared: with the setting
		/// on, a blocking anomaly on one side stops model updates on both sides. Returns either the
		/// whole result pair's sides or None.
		/// </summary>
		public FittingSide ProcessAutoFitResults(IReadOnlyPair<AutoFitResult> resultPair, IAutoFitResultCache resultCache)
		{
			var anomalyInfo = resultPair
				.Convert(new SideConverter<AutoFitResult, AdaptedAutofitAnomalies>((result, side) => new AdaptedAutofitAnomalies(AutoFitAnomaly.ParseFlags(result), _previouslySeenFlags[side].Value)));

			bool updateAcousticModel = anomalyInfo.All(r => r.ShouldUpdateModel());
			if(!_autoFitDetectionFlagsCancelModelUpdates)
			{
				updateAcousticModel = true;
			}

			using(_transactionManager.CreateTransactionOnSide(null, anomalyInfo.SupportedSide))
				anomalyInfo.ForEachSide((r, side) => _autofitSubfeatures[side].SetAutoFitResult(resultPair[side], updateAcousticModel));

			resultCache.SafeUpdateSides(anomalyInfo.SupportedSide, (lastResult, side) => lastResult.OnMeasurementMade(updateAcousticModel, anomalyInfo[side].FoundAnomalyFlags));

			// Update MultimemoryDataMgr here. The acoustic options will later use the data provided to cache pre adjustment responses when needed.
			FittingSide processedSide = updateAcousticModel ? resultPair.SupportedSide : FittingSide.None;
			// The pre-adjustment response is cached only when the model was updated, since
			// processedSide is None otherwise.
			foreach(var manager in _dataManagers.ViewFrom(processedSide))
				manager.CachePreAdjustmentResponse(true);

			return processedSide;
		}

		/// <summary>
		/// Runs TalnoMex on runOnSide and measures the sides that completed successfully. Failed or
		/// disconnected sides get DoNotContinue. Cancellation is checked right after the runner and
		/// again when the result is built; either time it turns every side into NeedsRollback.
		/// </summary>
		private async Task<IReadOnlyPair<AutoFitSubOpResult?>> DoCalibrationOperationAsync(FittingSide runOnSide, IAutoFitResultCache resultCache, IAutoFitUiMediator uiMediator, CancellationToken cancelToken)
		{
			// Mark the sides that TalnoMex is running on immediately so the UI control can properly display this status.
			resultCache.SafeUpdateSides(FittingSide.Binaural, (result, side) =>
				result with { RunningSubroutine = runOnSide.IsSideIncluded(side) ? AutoFitSubroutineType.Calibrate : AutoFitSubroutineType.None });

			// Prepares each side's data manager before measuring; the snapshot taken by the caller
			// restores it if the operation rolls back.
			foreach(var manager in _dataManagers.ViewFrom(runOnSide))
				manager.CacheOrResetToOriginalResponseWithPreservation(AcousticModelOptimizationType.AfDataAndAdjustment);

			_logger.Info($"Running TalnoMex as part of AutoFit on side: {runOnSide}.");

			using(resultCache.CreateEventAggregateTransaction())
			{
				// Cancelling while TalnoMex is running asks the runner to stop.
				cancelToken.Register(TryCancelTalnomex);
				// Awaited inside the cache-event transaction, so cache events raised during the
				// run are batched.
				await _fbcManager.TalnomexRunner.RunAsync(runOnSide);
			}

			// Example: runOnSide is Binaural, Left completes and Right fails, so only Left is
			// processed.
			FittingSide processFbcOnSide = _fbcManager.TalnomexRunner.Status.GetTrueSide(s => s is LongRunningProcessState.CompletedSuccessfully).Intersect(runOnSide);

			// A cancel rolls back every side, even those where TalnoMex succeeded.
			if(cancelToken.IsCancellationRequested)
			{
				return Pair.CreateWithSides<AutoFitSubOpResult?>(runOnSide, _ => AutoFitSubOpResult.NeedsRollback);
			}

			resultCache.SafeUpdateSides(runOnSide, (result, side) =>
			{
				bool wasProcessedOnSide = processFbcOnSide.IsSideIncluded(side);
				if(!result.IsInstrumentConnected)
				{
					return result.OnDisconnectedDuringOperation();
				}

				return result with { RunningSubroutine = wasProcessedOnSide ? AutoFitSubroutineType.Measure : AutoFitSubroutineType.None };
			});

			// Only sides that calibrated successfully are measured; the side set returned by
			// ProcessAutoFitResults is not used here.
			IReadOnlyPair<AutoFitResult> measurementResults = GenerateAutoFitResults(processFbcOnSide, uiMediator);

			_logger.Info($"Processing AutoFit results on side: {processFbcOnSide}.");

			ProcessAutoFitResults(measurementResults, resultCache);

			// Ensure that all sides that need to continue do so, and that all others stop.
			return Pair.CreateWithSides<AutoFitSubOpResult?>(runOnSide, s =>
				!cancelToken.IsCancellationRequested
					? processFbcOnSide.IsSideIncluded(s) ? AutoFitSubOpResult.Continue : AutoFitSubOpResult.DoNotContinue
					: AutoFitSubOpResult.NeedsRollback);
		}

		/// <summary>
		/// Target matches every side of runOnSide and then caches the post-adjustment response. It
		/// throws unless each of those sides has a completed operation that includes Calibrate. A
		/// binaural run shares one new Guid across both sides' TargetMatchAll calls; a single-side
		/// run passes false and null.
		/// </summary>
		public void DoTargetMatchForAutoFit(FittingSide runOnSide, IAutoFitResultCache resultCache)
		{
			// assert that the operation has completed the calibration
			if(!resultCache.CompletedOperations.ViewFrom(runOnSide).All(op => op.Value.HasFlag(AutoFitOperation.Calibrate)))
				throw new InvalidOperationException("Cannot target match for autofit when no preparation has been made");

			_logger.Info($"Running target match as part of AutoFit on side: {runOnSide}.");

			bool isBinaural = runOnSide == FittingSide.Binaural;
			Guid? binauralGuid = isBinaural ? Guid.NewGuid() : (Guid?)null;

			runOnSide.DoForApplicableSides(side =>
				_instruments[side].BestFitter.TargetMatchAll(isBinaural, binauralGuid));

			foreach(var manager in _dataManagers.ViewFrom(runOnSide))
				manager.CachePostAdjustmentResponse();
		}

		/// <summary>
		/// Runs synchronously inside the token's Cancel call, because it is registered on the
		/// token. Exceptions are swallowed, so none surface from Cancel, and the returned cancel
		/// task is not awaited. With no active run it targets None.
		/// </summary>
		private void TryCancelTalnomex()
		{
			try
			{
				_fbcManager.TalnomexRunner.CancelAsync(RunningOnSide);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Asks the fitting services which of sidesToCheck are disconnected; callers exclude the
		/// returned sides. A simulated pair returns None, so no side is excluded.
		/// </summary>
		private async Task<FittingSide> GetConnectedSides(FittingSide sidesToCheck)
		{
			if (FittingInstrumentUtils.IsInstrumentPairSimulated(_instruments))
			{
				return FittingSide.None;
			}

			return await _fittingServices.VerifyIfAnySidesAreDisconnectedAsync(sidesToCheck);
		}

		/// <summary>
		/// Per-side outcome of a sub-operation: Continue lets later steps run, DoNotContinue stops
		/// that side without undoing the others, and NeedsRollback makes the whole operation roll
		/// back.
		/// </summary>
		private enum AutoFitSubOpResult
		{
			Continue,
			DoNotContinue,
			NeedsRollback,
		}
	}
}
