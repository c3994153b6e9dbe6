/*
 * Switches visibility of the soft, average, loud and maximum output response curves. Each curve's
 * line and its symbols have separate setters, and each setter takes true to show.
 */
namespace ProFit.Application.FittingViews.FittingGraphs
{
    public interface IResponseCurvesVisibilityUpdatesClient
    {
        void SetLoudVisibility(bool visible);
        void SetSoftVisibility(bool visible);
        void SetAverageVisibility(bool visible);
        void SetMaxOutputVisibility(bool visible);

        void SetSoftCurveSymbolsVisibility(bool visible);
        void SetAverageCurveSymbolsVisibility(bool visible);
        void SetLoudCurveSymbolsVisibility(bool visible);
        void SetMaxOutputCurveSymbolsVisibility(bool visible);
    }
}
