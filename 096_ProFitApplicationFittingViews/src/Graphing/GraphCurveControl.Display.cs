/*
 * Registers the curve's display dependency properties. Most of them have change callbacks that
 * pass the new value on instead of only storing it: legend values go to LegendHelper on
 * MinMaxPath, the top-curve flag becomes a Panel z-index, and a change to the min/max visibility
 * raises a notification for RegionPathVisibility. Callbacks run only when a value changes, so the
 * defaults are never pushed anywhere.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ProFit.Application.FittingViews.Graphing
{
    /// <summary>
    /// The display settings the curve views (response, verify-comfort and model-update curves) set on a curve: its
    /// place and text in the legend, whether its min/max region shows, whether it is drawn over the other curves, and the legend symbol and
    /// name label it is shown with.
    /// </summary>
    public partial class GraphCurveControl
    {
        /// <summary>
        /// The sort order is attached to whatever MinMaxPath holds at the moment of the change.
        /// </summary>
        public static readonly DependencyProperty LegendSortOrderProperty = DependencyProperty.Register(
            nameof(LegendSortOrder), typeof(int), typeof(GraphCurveControl),
            new FrameworkPropertyMetadata(0, (o, e) => LegendHelper.SetLegendSortOrder(((GraphCurveControl)o).MinMaxPath, (int)e.NewValue)));
        public int LegendSortOrder
        {
            get { return (int)GetValue(LegendSortOrderProperty); }
            set { SetValue(LegendSortOrderProperty, value); }
        }

        /// <summary>
        /// The default null is never sent, because the callback runs only on a change. A later text
        /// goes to the same MinMaxPath as the sort order.
        /// </summary>
        public static readonly DependencyProperty LegendTextProperty = DependencyProperty.Register(
            nameof(LegendText), typeof(string), typeof(GraphCurveControl),
            new FrameworkPropertyMetadata(null, (o, e) => LegendHelper.SetLegendText(((GraphCurveControl)o).MinMaxPath, (string)e.NewValue)));
        public string LegendText
        {
            get { return (string)GetValue(LegendTextProperty); }
            set { SetValue(LegendTextProperty, value); }
        }

        /// <summary>
        /// Raises a property-changed notification for RegionPathVisibility, so bindings to that
        /// property read it again after each change of this one.
        /// </summary>
        public static readonly DependencyProperty MinMaxElementVisibilityProperty = DependencyProperty.Register(
            nameof(MinMaxElementVisibility), typeof(Visibility), typeof(GraphCurveControl),
            new FrameworkPropertyMetadata(Visibility.Visible, (o, e) => ((GraphCurveControl)o).OnPropertyChanged(nameof(RegionPathVisibility))));
        public Visibility MinMaxElementVisibility
        {
            get { return (Visibility)GetValue(MinMaxElementVisibilityProperty); }
            set { SetValue(MinMaxElementVisibilityProperty, value); }
        }

        /// <summary>
        /// true gives z-index 1 and false gives 0, so inside a Panel a top curve draws over curves
        /// left at the default 0. Several top curves share 1 and keep their child order among
        /// themselves.
        /// </summary>
        public static readonly DependencyProperty IsTopCurveProperty = DependencyProperty.Register(
            nameof(IsTopCurve), typeof(bool), typeof(GraphCurveControl),
            new FrameworkPropertyMetadata(false, (o, e) => Panel.SetZIndex((GraphCurveControl)o, (bool)e.NewValue ? 1 : 0)));
        public bool IsTopCurve
        {
            get { return (bool)GetValue(IsTopCurveProperty); }
            set { SetValue(IsTopCurveProperty, value); }
        }

        /// <summary>
        /// Has no callback: the geometry is only held here for bindings to read.
        /// </summary>
        public static readonly DependencyProperty MinMaxElementGeometryProperty = DependencyProperty.Register(
            nameof(MinMaxElementGeometry), typeof(Geometry), typeof(GraphCurveControl));
        public Geometry MinMaxElementGeometry
        {
            get { return (Geometry)GetValue(MinMaxElementGeometryProperty); }
            set { SetValue(MinMaxElementGeometryProperty, value); }
        }

        /// <summary>
        /// Typed as object, so either a string or an element can serve as the label. It is held
        /// without a callback.
        /// </summary>
        public static readonly DependencyProperty DisplayParameterNameLabelProperty = DependencyProperty.Register(
            nameof(DisplayParameterNameLabel), typeof(object), typeof(GraphCurveControl));
        public object DisplayParameterNameLabel
        {
            get { return GetValue(DisplayParameterNameLabelProperty); }
            set { SetValue(DisplayParameterNameLabelProperty, value); }
        }
    }
}
