/*
 * Immutable value that holds a grid line's index, its numeric value and whether it is shown.
 */
namespace ProFit.Application.FittingViews.FeedbackCanceller
{
    public class BarGridLine
    {
        public BarGridLine(int index, double value, bool visible)
        {
            Index = index;
            Value = value;
            Visible = visible;
        }
        public int Index { get; }
        public double Value { get; }
        public bool Visible { get; }
    }
}
