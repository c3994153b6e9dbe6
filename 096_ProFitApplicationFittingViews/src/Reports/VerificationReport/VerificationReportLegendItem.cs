using System.Windows.Media;
using ProFit.Application.FittingViews.RealTime;

namespace ProFit.Application.FittingViews.Reports.VerificationReport
{
    /// <summary>
    ///     Data container class for legend items in the verification report.
    /// </summary>
    public class VerificationReportLegendItem
    {
        /// <summary>
        ///     Constructor for <see cref="VerificationReportLegendItem"/>
        /// </summary>
        public VerificationReportLegendItem(DisplayOption? option, string label, Color? fill = null)
        {
            // A null option becomes the enum default, so DisplayOption alone cannot tell area
            // entries apart; use IsLine.
            DisplayOption = option ?? default;
            Label = label;

            // Without a fill colour the swatch is transparent, which curve entries rely on.
            Fill = new SolidColorBrush(fill ?? Colors.Transparent);
            IsLine = option != null;
        }

        /// <summary>
        ///     Display text for the legend item.
        /// </summary>
        public string Label { get; }

        /// <summary>
        ///     GraphCurve shown for the legend item designation.
        /// </summary>
        public DisplayOption DisplayOption { get; }

        /// <summary>
        ///     Sample fill object.
        /// </summary>
        public Brush Fill { get; }

        /// <summary>
        ///     Determines if we should display the shape of the curve, or a shape.
        /// </summary>
        public bool IsLine { get; }
    }
}
