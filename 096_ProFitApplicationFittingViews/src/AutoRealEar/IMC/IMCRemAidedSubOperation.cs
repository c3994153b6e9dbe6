/*
 * Runs one aided measurement for one set of conditions, as a step in the parent sequence. On
 * open-ear setups it mutes, applies the conditions and starts in-situ calibration, then waits for
 * a probe-status event delivered through OnData. After that it runs probes, unmutes, picks the
 * measurement index and target curves, and starts the measurement command. Results arrive later
 * through OnData, which relays data points and ends the operation on an error report. A lock keeps
 * OnStop's stop command apart from the stop checks and command starts.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Himsa.IMC2.DataDefinitions;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.AutoRealEar.IMC
{
	internal class IMCRemAidedSubOperation : IMCRemOperation
	{
		public override RemOperationType Operation
		{
			get
			{
				return RemOperationType.AidedMeasurement;
			}
		}

		public MeasurementConditions Conditions
		{
			get;
		}

		public InputLevelCategory Level
		{
			get;
		}

		public MeasurementType MeasurementType
		{
			get;
		}

		public event RemMeasurementDataHandler DataReceived;

		/// <summary>
		/// Called without a null check, so it must be set before start.
		/// </summary>
		public Action<IRemOperation, bool> MuteHandler
		{
			get;
			set;
		}

		protected override void Dispose(bool disposing)
		{
			this._inSituSignal.Dispose();

			base.Dispose(disposing);
		}

		public IMCRemAidedSubOperation(IMCRemTool imcTool, MeasurementConditions conditions, InputLevelCategory level, MeasurementType measurementType)
			: base(imcTool)
		{
			this.Conditions = conditions;
			this.Level = level;
			this.MeasurementType = measurementType;
		}

		public override bool CanStop
		{
			get
			{
				return true;
			}
		}

		protected override void OnReset()
		{
			this._inSituSignal.Reset();
			base.OnReset();
		}

		protected override void OnIMCStart()
		{
			object obj = null;
			// Open ear selects the in-situ calibration path and probe parameter 0. Otherwise
			// calibration is skipped and the probes run with parameter 1.
			bool hasOpenEar = base.IMCTool.MeasureInstruments.Any(i => i.AcousticOptionSideManager.IsOpenEar);
			if (hasOpenEar)
			{
				this.MuteHandler(this, true);
				object lockStartStopAsyncCommand = this._lockStartStopAsyncCommand;
				lock (lockStartStopAsyncCommand)
				{
					// Rechecked between commands, so that a stop requested in the meantime
					// prevents the next command from being sent.
					if (this.CheckStoppedOrError())
					{
						return;
					}
					base.IMCTool.SetMeasurementConditions(this.Conditions);
					if (this.CheckStoppedOrError())
					{
						return;
					}
					base.IMCTool.ExecuteCommand(IMCCommandEnum.CmdExecuteInSituCalibration, 1, ref obj, null);
				}
				// Polls every 500 ms, so a stop or error is noticed while waiting for the
				// probe-status event.
				while (!this._inSituSignal.WaitOne(500))
				{
					if (this.CheckStoppedOrError())
					{
						return;
					}
				}
				base.IMCTool.WaitForIdle(null);
			}
			else
			{
				// Setting the signal without calibrating makes OnStop send the measurement stop
				// rather than the calibration stop.
				this._inSituSignal.Set();
			}
			if (this.CheckStoppedOrError())
			{
				return;
			}
			base.IMCTool.ExecuteCommand(IMCCommandEnum.CmdExecuteProbes, hasOpenEar ? 0 : 1, ref obj, null);
			if (this.CheckStoppedOrError())
			{
				return;
			}
			// Unmuted only after the probes ran and no stop or error was found.
			this.MuteHandler(this, false);
			IReadOnlyPair<int?> readOnlyPair = base.IMCTool.DetermineAidedMeasurementIndices(this.Level, this.Conditions.Side);
			base.IMCTool.SetMeasurementConditions(this.Conditions);
			base.SetTargetCurvesForMeasurement(readOnlyPair);
			// The first index must be non-null, or Value throws InvalidOperationException.
			int value = readOnlyPair.First().Value;
			object lockStartStopAsyncCommand2 = this._lockStartStopAsyncCommand;
			lock (lockStartStopAsyncCommand2)
			{
				if (this.CheckStoppedOrError())
				{
					return;
				}
				AutoRealEarHelper.LogMessage("IMCRemAidedSubOperation.OnIMCStart" + string.Format(CultureInfo.InvariantCulture, ": Starting measurement - (Index: {0}, Side: {1}, {2}: {3}).", value, this.Conditions.Side, "Level", this.Level));
				base.IMCTool.ExecuteCommand(IMCCommandEnum.CmdStartAidedMeasurementPr, value, ref obj, null);
			}
		}

		/// <summary>
		/// Stopping becomes Stopped and returns true. Stopped or Error also returns true.
		/// </summary>
		private bool CheckStoppedOrError()
		{
			bool flag = base.State == RemOperationState.Stopping;
			bool result;
			if (flag)
			{
				base.SetStopped();
				result = true;
			}
			else
			{
				bool flag2 = base.State == RemOperationState.Stopped || base.State == RemOperationState.Error;
				result = flag2;
			}
			return result;
		}

		/// <summary>
		/// If the in-situ signal is not yet set, calibration is still running and is stopped with
		/// parameter 3. Otherwise the measurement is stopped with parameter 1.
		/// </summary>
		protected override void OnStop()
		{
			object lockStartStopAsyncCommand = this._lockStartStopAsyncCommand;
			lock (lockStartStopAsyncCommand)
			{
				object paramIn = null;
				bool inSituDone = this._inSituSignal.WaitOne(0);
				if (!inSituDone)
				{
					AutoRealEarHelper.LogMessage("IMCRemAidedSubOperation.OnStop: Stopping in-situ calibration.");
					base.IMCTool.ExecuteCommand(IMCCommandEnum.CmdStopMeasurement, 3, ref paramIn, null);
					return;
				}
				AutoRealEarHelper.LogMessage("IMCRemAidedSubOperation.OnStop: Stopping the measurement.");
				base.IMCTool.ExecuteCommand(IMCCommandEnum.CmdStopMeasurement, 1, ref paramIn, null);
			}
		}

		/// <summary>
		/// An error report ends the operation with its status text. Data points are relayed with
		/// the condition's signal level as the input level argument. Probe status sets the in-situ
		/// signal, which releases the wait in OnIMCStart.
		/// </summary>
		public override void OnData(DataReady data)
		{
			if (data.Status == DataReadyType.DrError)
			{
				base.End(data.StatusText, new WaitHandle[]
				{
					this._inSituSignal
				});
			}
			else
			{
				if (data.Status == DataReadyType.DrDataPoints)
				{
					if (data.Data != null)
					{
						SortedList<int, double> dataPoints = base.GetDataPoints(data, false);
						RemMeasurementDataHandler dataReceived = this.DataReceived;
						if (dataReceived != null)
						{
							dataReceived(this, base.IMCTool.ConvertSide(data.Side), dataPoints, this.Conditions.SignalLevel, this.MeasurementType, this.Level, null, null);
						}
					}
				}
				else
				{
					if (data.Status == DataReadyType.DrProbeStatus)
					{
						this._inSituSignal.Set();
					}
				}
			}
		}

		/// <summary>
		/// For example, the point (1000, 62.5) at signal level 65 gives Frequency 1000, Stimulus 65
		/// and Response 62.5m.
		/// </summary>
		private TargetPoint ToTargetPoint(KeyValuePair<int, double> point)
		{
			return new TargetPoint
			{
				Frequency = point.Key,
				Stimulus = this.Conditions.SignalLevel,
				Response = Convert.ToDecimal(point.Value)
			};
		}

		private readonly ManualResetEvent _inSituSignal = new ManualResetEvent(false);

		private readonly object _lockStartStopAsyncCommand = new object();
	}
}
