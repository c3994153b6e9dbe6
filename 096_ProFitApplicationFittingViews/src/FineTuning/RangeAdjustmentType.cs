/*
 * Lists the range adjustment kinds: none, decibel range with or without step size, and reserve
 * gain and attenuation variants.
 */
namespace ProFit.Application.FittingViews.FineTuning
{
    public enum RangeAdjustmentType
    {
        None,
        RangeInDBOnly,
        RangeInDBWithStepSize,
        ReserveGainAndStepSize,
        AdjustableAttenuationAndReserveGain,
        AdjustableAttenuationAndReserveGain_LockStep
    }
}
