namespace ProFit.Application.FittingViews.Graphing
{
    /// <summary>
    /// The vertical range a graph shows: Min is the value at the top of
    /// the plot and Max the value at the bottom, as the graph view models fill them; VpRatio is the
    /// share of the control's height the plot takes.
    /// </summary>
    public class VerticalAxisData
    {
        public double Min { get; set; }

        public double Max { get; set; }

        public double VpRatio { get; set; }
    }
}
