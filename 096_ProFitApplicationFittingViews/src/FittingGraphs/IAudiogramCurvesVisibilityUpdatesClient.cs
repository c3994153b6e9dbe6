/*
 * Lets a graph be told to show or hide its threshold curve.
 */
namespace ProFit.Application.FittingViews.FittingGraphs
{
    public interface IAudiogramCurvesVisibilityUpdatesClient
    {
        void SetThresholdCurveVisible(bool value);
    }
}
