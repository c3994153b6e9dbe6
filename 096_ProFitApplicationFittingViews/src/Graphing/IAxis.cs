/*
 * Maps axis values to pixels and back, using the range and pixel length given by SetAxisData.
 */
namespace ProFit.Application.FittingViews.Graphing
{
    public interface IAxis
    {
        void SetAxisData(double min, double max, double lengthInPix);
        double ToPix(double position);
        double FromPix(double positionInPix);
        double Min { get; }
        double Max { get; }
    }
}
