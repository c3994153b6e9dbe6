/*
 * The combinations of volume control adjustments a device can offer; None means no adjustment is
 * available.
 */
namespace ProFit.Application.FittingViews.FineTuning
{
	public enum AvailableVolumeControlAdjustmentTypes
	{
		None,
		AnalogGainOnly,
		DigitalGainOnly,
		DigitalGainAndRange,
		ReserveGainAndStepSize,
		AdjustableAttenuationAndReserveGain,
		AdjustableAttenuationAndReserveGain_LockStep
	}
}
