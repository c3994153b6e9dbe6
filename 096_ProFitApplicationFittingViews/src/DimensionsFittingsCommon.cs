using System.Windows;

namespace ProFit.Application.FittingViews
{
    /// <summary>
    /// The dimensions the fitting views share (resource "DimensionsFittings.Common"): the height of the accordion
    /// section headers and the margin of the basic adjustments window. Their values are set where the resource is
    /// declared.
    /// </summary>
    public class DimensionsFittingsCommon
    {
        public double AccordionHeaderHeight { get; set; }

        public Thickness BasicAdjustmentsWindowMargin { get; set; }
    }
}
