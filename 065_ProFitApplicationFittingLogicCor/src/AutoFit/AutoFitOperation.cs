/*
 * Flag values selecting calibration, target matching, or both combined by bitwise OR.
 */
using System;

namespace ProFit.Application.FittingLogicCore.AutoFit
{
    [Flags]
	public enum AutoFitOperation : byte
	{
		None = 0,
		Calibrate = 1,
		TargetMatch = 2,
		CalibrateAndTargetMatch = Calibrate | TargetMatch,
	}
}
