/*
 * The calibration variant of a real-ear operation. It is configured with a maximum sound level and
 * reports per-side SortedList data points through DataReceived.
 */
using System;
using ProFit.Framework.Components;
using System.Collections.Generic;

namespace ProFit.Application.FittingViews.AutoRealEar
{
	public interface IRemCalibrationOperation : IRemOperation, IDisposable
	{
		int MaxSoundLevel { get; }

		event RemCalibrationDataHandler DataReceived;

		void SetParameters(int maxSoundLevel);
	}

	public delegate void RemCalibrationDataHandler(IRemCalibrationOperation operation, FittingSide side, SortedList<int, double> dataPoints);
}
