/*
 * Per-side state of a boolean feature: not supported, disabled or enabled.
 */
namespace ProFit.Application.FittingViews.FittingSummary
{
    public enum BoolPerSideStatus
    {
        NotSupported,
        Disabled,
        Enabled
    }
}
