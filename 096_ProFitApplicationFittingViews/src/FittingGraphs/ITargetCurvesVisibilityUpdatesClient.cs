/*
 * Switches visibility of the soft, average and loud target curves, with true meaning shown.
 */
namespace ProFit.Application.FittingViews.FittingGraphs
{
    public interface ITargetCurvesVisibilityUpdatesClient
    {
        void SetLoudVisibility(bool value);
        void SetSoftVisibility(bool value);
        void SetAverageVisibility(bool value);
    }
}
