/*
 * Says whether an adjustment is supported, or whether the instrument or the adjustment is the
 * reason it is not.
 */
namespace ProFit.Application.FittingViews.FittingSummary
{
    public enum AdjustmentSupport
    {
        InstrumentNotSupported,
        AdjustmentNotSupported,
        Supported
    }
}
