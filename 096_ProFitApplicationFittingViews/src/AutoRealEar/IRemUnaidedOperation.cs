/*
 * An unaided real-ear operation, configured by a maximum sound level, that reports data through
 * DataReceived and mute requests through MuteHandler.
 */
using System;

namespace ProFit.Application.FittingViews.AutoRealEar
{
	public interface IRemUnaidedOperation : IRemOperation, IDisposable
	{
		int MaxSoundLevel { get; }

		event RemMeasurementDataHandler DataReceived;

		Action<IRemOperation, bool> MuteHandler { get; set; }

		void SetParameters(int maxSoundLevel);
	}
}
