/*
 * Defines an aided real-ear measurement operation and the delegates that carry its results.
 * Callers configure it through SetParameters, and the matching getters read those values back.
 * Callers also plug in callbacks for completion, the tolerance check and muting. Measured curves
 * arrive through DataReceived as SortedList<int, double> points for a side and input level.
 */
using System;
using ProFit.Framework.Components;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace ProFit.Application.FittingViews.AutoRealEar
{
	public interface IRemAidedOperation : IRemOperation, IDisposable
	{
		int MaxSoundLevel { get; }

		bool MeasureSoft { get; }

		bool MeasureMedium { get; }

		bool MeasureLoud { get; }

		int MPOSweepLevel { get; }

		bool MeasureOnly { get; }

		event RemMeasurementDataHandler DataReceived;

		RemAidedMeasurementCompleteHandler MeasurementCompleteHandler { get; set; }

		Func<IRemOperation, bool> AreWithinToleranceHandler { get; set; }

		Action<IRemOperation, bool> MuteHandler { get; set; }

		void SetParameters(int maxSoundLevel, bool measureSoft, bool measureMedium, bool measureLoud, int mpoSweepLevel,
		                   bool measureOnly);
	}


	public enum MeasurementType
	{
		NotApplicable,
		AutomaticInitialMeasurement,
		AutomaticValidationMeasurement,
		ManualAdjustValidationMeasurement,
	}


	/// <summary>
	/// Completion callback that receives the operation, the side, the input level category and the
	/// kind of measurement, and returns a bool.
	/// </summary>
	public delegate bool RemAidedMeasurementCompleteHandler(
		IRemOperation operation,
		FittingSide side,
		InputLevelCategory level,
		MeasurementType measurementType);


	/// <summary>
	/// The trailing parameters are optional and default to NotApplicable, MPO and null
	/// speech-region bounds, so a caller reporting a plain curve can leave them out.
	/// </summary>
	public delegate void RemMeasurementDataHandler(
		IRemOperation operation,
		FittingSide side,
		System.Collections.Generic.SortedList<int, double> dataPoints,
		int inputLevel,
		MeasurementType measurementType = MeasurementType.NotApplicable,
		InputLevelCategory level = InputLevelCategory.MPO,
		System.Collections.Generic.SortedList<int, double> speechRegionLower = null,
		System.Collections.Generic.SortedList<int, double> speechRegionUpper = null);
}
