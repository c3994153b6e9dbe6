/*
 * Runs an aided real-ear measurement sequence as one operation. It builds a list of
 * sub-operations, one per measurement condition, and runs them one at a time, blocking on each
 * until it finishes. SetParameters and MuteHandler must be set before start. Each sub-operation's
 * data, status and state events are relayed to this operation. A final state sets a shared signal
 * that RunMeasurement waits on. Unless MeasureOnly is set, the initial measurements repeat until
 * AreWithinToleranceHandler accepts them, and then the validation measurements run. OnStop takes
 * the same lock that RunMeasurement starts under and stops whichever sub-operation is executing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Himsa.IMC2.DataDefinitions;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.AutoRealEar.IMC
{
	internal class IMCRemAidedOperation : IMCRemOperation, IRemAidedOperation, IRemOperation, IDisposable
	{
		public override RemOperationType Operation
		{
			get
			{
				return RemOperationType.AidedMeasurement;
			}
		}

		public int MaxSoundLevel
		{
			get;
			private set;
		}

		public bool MeasureSoft
		{
			get;
			private set;
		}

		public bool MeasureMedium
		{
			get;
			private set;
		}

		public bool MeasureLoud
		{
			get;
			private set;
		}

		public int MPOSweepLevel
		{
			get;
			private set;
		}

		public bool MeasureOnly
		{
			get;
			private set;
		}

		/// <summary>
		/// Raised for every data batch from any sub-operation, with this operation as the sender
		/// rather than the sub-operation.
		/// </summary>
		public event RemMeasurementDataHandler DataReceived;

		/// <summary>
		/// Called after each sub-measurement that ends Complete. A false return turns the whole
		/// operation into a general error and ends the sequence.
		/// </summary>
		public RemAidedMeasurementCompleteHandler MeasurementCompleteHandler
		{
			get;
			set;
		}

		/// <summary>
		/// Checked after each full pass of initial measurements. When it returns true, the sequence
		/// moves on to validation. When it is null, the initial pass runs once.
		/// </summary>
		public Func<IRemOperation, bool> AreWithinToleranceHandler
		{
			get;
			set;
		}

		/// <summary>
		/// Copied into each sub-operation when it is created. This operation also calls it with
		/// true whenever a sequence ends or fails.
		/// </summary>
		public Action<IRemOperation, bool> MuteHandler
		{
			get;
			set;
		}

		/// <summary>
		/// Detaches this operation's handlers from the sub-operations in both current lists before
		/// disposing them, and then disposes both signals.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			foreach (IMCRemAidedSubOperation item in this._measurementOperations.Concat(this._validationMeasurementOperations))
			{
				// remove event handlers
				item.MuteHandler = null;
				item.DataReceived -= MeasurementOp_DataReceived;
				item.StatusUpdated -= MeasurementOp_StatusUpdated;
				item.StateUpdated -= MeasurementOp_StateUpdated;

				// dispose
				item.Dispose();
			}
			this._measurementCompleteSignal.Dispose();
			this._stopSignal.Dispose();

			base.Dispose(disposing);
		}

		/// <summary>
		/// An mpoSweepLevel of -1 means no MPO measurement is added. measureOnly limits the run to
		/// manual-adjust validation measurements.
		/// </summary>
		public void SetParameters(int maxSoundLevel, bool measureSoft, bool measureMedium, bool measureLoud, int mpoSweepLevel, bool measureOnly)
		{
			this.MaxSoundLevel = maxSoundLevel;
			this.MeasureSoft = measureSoft;
			this.MeasureMedium = measureMedium;
			this.MeasureLoud = measureLoud;
			this.MPOSweepLevel = mpoSweepLevel;
			this.MeasureOnly = measureOnly;
		}

		public IMCRemAidedOperation(IMCRemTool imcTool)
			: base(imcTool)
		{
		}

		public override bool CanStop
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// MPO uses sweep conditions at MPOSweepLevel, and every other level uses ISTS conditions
		/// for that level. A null condition set means the tool does not support the level. One
		/// sub-operation is created per condition and filed by type into the initial or validation
		/// list. The order of calls here sets the run order.
		/// </summary>
		private void AddMeasurement(InputLevelCategory level, MeasurementType measurementType)
		{
			IEnumerable<MeasurementConditions> enumerable = (level == InputLevelCategory.MPO) ? base.IMCTool.CreateMPOSweepConditions(this.MPOSweepLevel) : base.IMCTool.CreateISTSConditions(level);
			if (enumerable == null)
			{
				throw new NotImplementedException(string.Format("Requested {0} measurement not supported by {1}", level, base.IMCTool.DisplayName));
			}
			foreach (MeasurementConditions c in enumerable)
			{
				IMCRemAidedSubOperation imcremAidedSubOperation = new IMCRemAidedSubOperation(base.IMCTool, c, level, measurementType);
				imcremAidedSubOperation.MuteHandler = this.MuteHandler;
				imcremAidedSubOperation.DataReceived += MeasurementOp_DataReceived;
				imcremAidedSubOperation.StatusUpdated += MeasurementOp_StatusUpdated;
				imcremAidedSubOperation.StateUpdated += MeasurementOp_StateUpdated;
				switch (measurementType)
				{
					case MeasurementType.AutomaticInitialMeasurement:
						this._measurementOperations.Add(imcremAidedSubOperation);
						break;
					case MeasurementType.AutomaticValidationMeasurement:
					case MeasurementType.ManualAdjustValidationMeasurement:
						this._validationMeasurementOperations.Add(imcremAidedSubOperation);
						break;
					default:
						// Only the three measurement types above can be queued; any other type is
						// rejected here.
						throw new InvalidOperationException();
				}
			}
		}

		/// <summary>
		/// Forwards the data under this operation's identity; speech-region arguments are passed on
		/// as null.
		/// </summary>
		private void MeasurementOp_DataReceived(IRemOperation sender, Framework.Components.FittingSide side, SortedList<int, double> dataPoints, int inputLevelCategory, MeasurementType measurementType = MeasurementType.NotApplicable, InputLevelCategory level = InputLevelCategory.Average, SortedList<int, double> speechRegionLower = null, SortedList<int, double> speechRegionUpper = null)
		{
			RemMeasurementDataHandler dataReceived = this.DataReceived;
			if (dataReceived != null) {
				dataReceived(this, side, dataPoints, inputLevelCategory, measurementType, level, null, null);
			}
		}

		/// <summary>
		/// The parent's status text mirrors whichever sub-operation last reported a status.
		/// </summary>
		private void MeasurementOp_StatusUpdated(IRemOperation operation)
		{
			base.SetStatus(operation.Status);
		}

		/// <summary>
		/// Any state ordered at or after Complete in the enum releases the wait in RunMeasurement,
		/// which then reads the sub-operation's actual final state.
		/// </summary>
		private void MeasurementOp_StateUpdated(IRemOperation operation)
		{
			if (operation.State >= RemOperationState.Complete)
			{
				this._measurementCompleteSignal.Set();
			}
		}

		/// <summary>
		/// Starts one sub-measurement and blocks until it finishes. It returns true only when the
		/// sub-measurement ends Complete and MeasurementCompleteHandler does not return false. An
		/// Error state copies the sub-operation's error onto this operation, a Stopped state marks
		/// this operation stopped, and both return false.
		/// </summary>
		private bool RunMeasurement(IMCRemAidedSubOperation measurement)
		{
			// Reset before starting so that the previous sub-measurement's completion does not
			// release the wait at once.
			this._measurementCompleteSignal.Reset();
			measurement.Reset();
			object lockStop = this._lockStop;
			bool lockTaken = false;
			string statusFormat;
			try
			{
				Monitor.Enter(lockStop, ref lockTaken);
				// Checked under the same lock as OnStop, so a stop either lands before this check,
				// and nothing starts, or after Start has been called.
				if (this.CheckStoppedOrError())
				{
					return false;
				}
				else
				{
					MeasurementConditions conditions = measurement.Conditions;
					// Invariant culture keeps the level as plain digits, for example "65", in both
					// the status text and the log.
					string signalLevelText = conditions.SignalLevel.ToString(CultureInfo.InvariantCulture);
					string format;
					// The status template depends on the measurement type and, for validation
					// runs, on whether the level is MPO. The signal level fills the template.
					switch (measurement.MeasurementType)
					{
						case MeasurementType.AutomaticInitialMeasurement:
							format = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.pftsStatus_AidedMeaurement);
							break;
						case MeasurementType.AutomaticValidationMeasurement:
							format = ((measurement.Level == InputLevelCategory.MPO) ? UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.pftsStatus_AidedVerifyingMPOMeasurement) : UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.pftsStatus_AidedVerifyingMeasurement));
							break;
						case MeasurementType.ManualAdjustValidationMeasurement:
							format = ((measurement.Level != InputLevelCategory.MPO) ? UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.pftsStatus_AidedMeasurement) : UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.pftsStatus_VerificationMPO));
							break;
						default:
							throw new NotImplementedException();
					}
					statusFormat = format;
					base.SetStatus(string.Format(CultureInfo.InvariantCulture, statusFormat, signalLevelText));
					switch (measurement.MeasurementType)
					{
						case MeasurementType.AutomaticInitialMeasurement:
							AutoRealEarHelper.LogMessage(FormattableStringFactory.Create("{0}.{1}: Starting the initial measurement run at {2} dB SPL ({3}).", new object[]
							{
								"IMCRemAidedOperation",
								"RunMeasurement",
								signalLevelText,
								measurement.Level
							}).ToString(CultureInfo.InvariantCulture));
							break;
						case MeasurementType.AutomaticValidationMeasurement:
							AutoRealEarHelper.LogMessage(FormattableStringFactory.Create("{0}.{1}: Starting the validation measurement run at {2} dB SPL ({3}).", new object[]
							{
								"IMCRemAidedOperation",
								"RunMeasurement",
								signalLevelText,
								measurement.Level
							}).ToString(CultureInfo.InvariantCulture));
							break;
						case MeasurementType.ManualAdjustValidationMeasurement:
							AutoRealEarHelper.LogMessage(FormattableStringFactory.Create("{0}.{1}: Starting the manual adjust validation measurement run at {2} dB SPL ({3}).", new object[]
							{
								"IMCRemAidedOperation",
								"RunMeasurement",
								signalLevelText,
								measurement.Level
							}).ToString(CultureInfo.InvariantCulture));
							break;
					}
					// The lock is released before the wait below, so that OnStop can take it and
					// stop this sub-measurement while it runs.
					measurement.Start();
				}
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(lockStop);
				}
			}
			// No timeout, so this returns only after StateUpdated reports a final state.
			this._measurementCompleteSignal.WaitOne();
			bool measurementIncomplete = measurement.State != RemOperationState.Complete;
			bool result;
			if (measurementIncomplete)
			{
				if (measurement.State == RemOperationState.Error)
				{
					base.SetError(measurement.Error);
				}
				else
				{
					if (measurement.State == RemOperationState.Stopped)
					{
						base.SetStopped();
					}
				}
				result = false;
			}
			else
			{
				// When no handler is set, the null-conditional call yields null rather than false,
				// and the measurement counts as accepted.
				if (this.MeasurementCompleteHandler?.Invoke(this, base.IMCTool.ConvertSide(measurement.Conditions.Side), measurement.Level, measurement.MeasurementType) == false)
				{
					base.SetError(new RemToolError(RemToolErrorType.General, null, null));
					result = false;
				}
				else
				{
					result = true;
				}
			}
			return result;
		}

		/// <summary>
		/// Fresh lists on each reset make a restart build its sequence anew. Clearing the stop
		/// signal keeps an earlier stop from ending the next run.
		/// </summary>
		protected override void OnReset()
		{
			this._measurementCompleteSignal.Reset();
			this._measurementOperations = new List<IMCRemAidedSubOperation>();
			this._validationMeasurementOperations = new List<IMCRemAidedSubOperation>();
			this._stopSignal.Reset();
			base.OnReset();
		}

		protected override void OnIMCStart()
		{
			if (this.MuteHandler == null)
			{
				// MuteHandler is required because every exit path below calls it without a null
				// check.
				throw new Exception("MuteHandler must be set before execution.");
			}
			// Calibration mode 0 is chosen when any measuring instrument reports open ear, and
			// mode 1 otherwise.
			TMeasurementCalibrationMode value = base.IMCTool.MeasureInstruments.Any(i => i.AcousticOptionSideManager.IsOpenEar) ? (TMeasurementCalibrationMode)0 : (TMeasurementCalibrationMode)1;
			object paramIn = value;
			base.IMCTool.ExecuteCommand(IMCCommandEnum.CmdSetMeasurementCalibrationMode, 0, ref paramIn, null);
			base.IMCTool.SetMaxSoundLevel(this.MaxSoundLevel);
			// Example: MeasureSoft and MeasureLoud are set and MPOSweepLevel is -1 in a full run.
			// The initial list then holds Soft then Loud, and the validation list holds Soft then
			// Loud, with each level repeated once per condition the tool returns. In MeasureOnly
			// mode only the validation list is filled.
			bool measureOnly = this.MeasureOnly;
			if (measureOnly)
			{
				bool measureSoft = this.MeasureSoft;
				if (measureSoft)
				{
					this.AddMeasurement(InputLevelCategory.Soft, MeasurementType.ManualAdjustValidationMeasurement);
				}
				bool measureMedium = this.MeasureMedium;
				if (measureMedium)
				{
					this.AddMeasurement(InputLevelCategory.Average, MeasurementType.ManualAdjustValidationMeasurement);
				}
				bool measureLoud = this.MeasureLoud;
				if (measureLoud)
				{
					this.AddMeasurement(InputLevelCategory.Loud, MeasurementType.ManualAdjustValidationMeasurement);
				}
				if (this.MPOSweepLevel != -1)
				{
					this.AddMeasurement(InputLevelCategory.MPO, MeasurementType.ManualAdjustValidationMeasurement);
				}
			}
			else
			{
				bool measureSoft = this.MeasureSoft;
				if (measureSoft)
				{
					this.AddMeasurement(InputLevelCategory.Soft, MeasurementType.AutomaticInitialMeasurement);
					this.AddMeasurement(InputLevelCategory.Soft, MeasurementType.AutomaticValidationMeasurement);
				}
				bool measureMedium = this.MeasureMedium;
				if (measureMedium)
				{
					this.AddMeasurement(InputLevelCategory.Average, MeasurementType.AutomaticInitialMeasurement);
					this.AddMeasurement(InputLevelCategory.Average, MeasurementType.AutomaticValidationMeasurement);
				}
				bool measureLoud = this.MeasureLoud;
				if (measureLoud)
				{
					this.AddMeasurement(InputLevelCategory.Loud, MeasurementType.AutomaticInitialMeasurement);
					this.AddMeasurement(InputLevelCategory.Loud, MeasurementType.AutomaticValidationMeasurement);
				}
				if (this.MPOSweepLevel != -1)
				{
					this.AddMeasurement(InputLevelCategory.MPO, MeasurementType.AutomaticValidationMeasurement);
				}
			}
			// MeasureOnly clears just the aided curves for the levels about to be measured and
			// keeps the rest, while a full run clears every curve.
			bool measureOnly2 = this.MeasureOnly;
			if (measureOnly2)
			{
				foreach (InputLevelCategory level in this._validationMeasurementOperations.Select(m => m.Level).Distinct())
				{
					base.IMCTool.ClearAidedMeasurementCurves(level);
				}
			}
			else
			{
				base.IMCTool.ClearAllMeasurementCurves(false);
			}
			if (!this.MeasureOnly)
			{
				bool repeatMeasurements = true;
				// Each pass runs the initial list in order. Any failure mutes and returns without
				// completing. There is no cap on the number of passes.
				while (repeatMeasurements)
				{
					foreach (IMCRemAidedSubOperation measurement in this._measurementOperations)
					{
						if (!this.RunMeasurement(measurement))
						{
							this.MuteHandler(this, true);
							return;
						}
					}
					this.MuteHandler(this, true);
					if (this.CheckStoppedOrError())
					{
						return;
					}
					repeatMeasurements = (this.AreWithinToleranceHandler != null && !this.AreWithinToleranceHandler(this));
				}
				// Initial curves are cleared once tolerance is reached, so that validation starts
				// from empty curves.
				base.IMCTool.ClearAllMeasurementCurves(false);
			}
			foreach (IMCRemAidedSubOperation validationMeasurement in this._validationMeasurementOperations)
			{
				if (!this.RunMeasurement(validationMeasurement))
				{
					this.MuteHandler(this, true);
					return;
				}
			}
			// Reached only when every validation measurement succeeded. The output is muted and
			// the operation marked complete.
			this.MuteHandler(this, true);
			base.SetComplete();
		}

		/// <summary>
		/// Looks for an executing sub-operation in the initial list first and then in the
		/// validation list. If none is running, this operation is marked stopped directly. The stop
		/// signal is set in both cases, so the next CheckStoppedOrError in the loop ends the
		/// sequence.
		/// </summary>
		protected override void OnStop()
		{
			object lockStop = this._lockStop;
			lock (lockStop)
			{
				IMCRemAidedSubOperation executingOperation = this._measurementOperations.FirstOrDefault(op => op.State == RemOperationState.Executing);
				if (executingOperation == null)
				{
					executingOperation = this._validationMeasurementOperations.FirstOrDefault(op => op.State == RemOperationState.Executing);
				}
				IMCRemAidedSubOperation operationToStop = executingOperation;
				if (operationToStop != null)
				{
					operationToStop.Stop();
				}
				else
				{
					base.SetStopped();
				}
				this._stopSignal.Set();
			}
		}

		/// <summary>
		/// Polls the stop signal without waiting. A pending stop moves this operation to Stopped
		/// and returns true, and an existing Error state also returns true.
		/// </summary>
		protected bool CheckStoppedOrError()
		{
			bool stopSignalled = this._stopSignal.WaitOne(0);
			bool stopRequested = stopSignalled;
			bool result;
			if (stopRequested)
			{
				base.SetStopped();
				result = true;
			}
			else
			{
				bool inError = base.State == RemOperationState.Error;
				bool errorSet = inError;
				result = (errorSet ? true : false);
			}
			return result;
		}

		/// <summary>
		/// Manual reset, so it stays set until RunMeasurement resets it before the next
		/// sub-measurement.
		/// </summary>
		private readonly ManualResetEvent _measurementCompleteSignal = new ManualResetEvent(false);

		private List<IMCRemAidedSubOperation> _measurementOperations = new List<IMCRemAidedSubOperation>();

		private List<IMCRemAidedSubOperation> _validationMeasurementOperations = new List<IMCRemAidedSubOperation>();

		/// <summary>
		/// Shared by RunMeasurement and OnStop, so that checking for a stop and starting a
		/// sub-measurement happen as one step.
		/// </summary>
		private readonly object _lockStop = new object();

		private readonly ManualResetEvent _stopSignal = new ManualResetEvent(false);
	}
}
