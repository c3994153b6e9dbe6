namespace ProFit.Application.FittingViews.AdjustmentBinding
{
	// An attempt at centralizing the code for when to enable individual sides in a binaural context.

	// The current "and" behavior is applied to the:
	// Directional Mic/Adaptive Directional Mic
	// Adaptive Directional Mic In Quiet
	// Adaptive Directional Mic In Noise
	// Adaptive Directional Mic In Segement Video
	// Adaptive Speech First (Fine Tuning)

	// The current "or" behavior is applied to the:
	// SoundFocus
	// SoundFocus In Noise
	// SoundFocus In Motion
	// SoundFocus In Segment Video
	// Adaptive Speech Second (Fine Tuning)
	// Adaptive Speech Third (Fine Tuning)
	// Automatic Motion (Fine Tuning)

	public enum IsSelectedBinauralLogic
	{
		/// <summary>
		/// AND needs both sides, OR either side, as in the other binaural enums.
		/// </summary>
		AND,
		OR,
	}
}
