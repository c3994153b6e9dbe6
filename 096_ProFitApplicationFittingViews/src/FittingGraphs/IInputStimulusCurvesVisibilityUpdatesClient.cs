/*
 * Adds multicurve visibility to the soft, average and loud target curve visibility switches.
 */
namespace ProFit.Application.FittingViews.FittingGraphs
{
    public interface IInputStimulusCurvesVisibilityUpdatesClient : ITargetCurvesVisibilityUpdatesClient
    {
        void SetMulticurveVisibility(bool value);
    }
}
