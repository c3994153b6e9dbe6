/*
 * Runs a complete probe calibration on the tool's measure side after applying the maximum sound
 * level. Tool replies arrive through OnData, which relays calibration data points to DataReceived
 * and ends the operation when the probe-status-finished report comes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Himsa.IMC2.DataDefinitions;
using Newtonsoft.Json;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.AutoRealEar.IMC
{
	internal class IMCRemCalibrationOperation : IMCRemOperation, IRemCalibrationOperation, IRemOperation, IDisposable
	{
		public IMCRemCalibrationOperation(IMCRemTool imcTool)
			: base(imcTool)
		{
		}

		public override RemOperationType Operation
		{
			get
			{
				return RemOperationType.Calibration;
			}
		}

		public int MaxSoundLevel
		{
			get;
			private set;
		}

		public event RemCalibrationDataHandler DataReceived;

		public void SetParameters(int maxSoundLevel)
		{
			this.MaxSoundLevel = maxSoundLevel;
		}

		public override bool CanStop
		{
			get
			{
				return true;
			}
		}

		protected override void OnIMCStart()
		{
			base.IMCTool.SetMaxSoundLevel(this.MaxSoundLevel);
			object paramIn = new ProbeCalibration
			{
				UIStatus = ShowMode.SHM__WAIT,
				Side = base.IMCTool.IMCMeasureSide
			};
			base.IMCTool.ExecuteCommand(IMCCommandEnum.CmdExecuteCompleteCalibration, 0, ref paramIn, null);
		}

		protected override void OnStop()
		{
			object paramIn = null;
			// Parameter 2 selects the stop used for calibration, unlike the 1 and 3 that the aided
			// sub-operation sends.
			base.IMCTool.ExecuteCommand(IMCCommandEnum.CmdStopMeasurement, 2, ref paramIn, null);
		}

		public override void OnData(DataReady data)
		{
			if (data.Status == DataReadyType.DrProbeStatusFinished)
			{
				base.End(data.StatusText, null);
			}
			else
			{
				if (data.Status == DataReadyType.DrDataPoints && data.Data != null)
				{
					// The second argument is true here and false in the aided path.
					SortedList<int, double> dataPoints = base.GetDataPoints(data, true);
					RemCalibrationDataHandler dataReceived = this.DataReceived;
					if (dataReceived != null)
					{
						dataReceived(this, base.IMCTool.ConvertSide(data.Side), dataPoints);
					}
				}
			}
		}
	}
}
