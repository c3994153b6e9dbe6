using ProFit.Resources.GlobalResources;

namespace ProFit.Application.FittingLogicCore.AutoFit
{
	/// <summary>
	/// Values are stored as a byte code. First and Repeat separate a first failure from a repeated
	/// one. Undefined is 0xFF, apart from the other codes.
	/// </summary>
	public enum AutoFitResultState
	{
		/// <summary> Equals 0x00 </summary>
		NotRun,

		/// <summary> Equals 0x01 </summary>
		Disconnected,

		/// <summary> Equals 0x02 </summary>
		NotCompleted,

		/// <summary> Equals 0x03 </summary>
		UnreliableMeasureFirst,

		/// <summary> Equals 0x04 </summary>
		WearDetectionFirst,

		/// <summary> Equals 0x05 </summary>
		LeakDetectedFirst,

		/// <summary> Equals 0x06 </summary>
		UnreliableMeasureRepeat,

		/// <summary> Equals 0x07 </summary>
		WearDetectionRepeat,

		/// <summary> Equals 0x08 </summary>
		LeakDetectedRepeat,

		/// <summary> Equals 0x09 </summary>
		Success,

		/// <summary> Equals 0xff </summary>
		Undefined = 0xFF,
	}
}
