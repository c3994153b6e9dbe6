using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.Graphing
{
    /// <summary>
    /// The legend of a graph (the report legend): lists the legend items it is given, groups or single items.
    /// </summary>
    public class GraphLegend : ItemsControl
    {
        public static readonly DependencyProperty LegendItemsProperty = DependencyProperty.Register(
            nameof(LegendItems), typeof(IEnumerable), typeof(GraphLegend),
            new FrameworkPropertyMetadata(null, (o, e) => ((GraphLegend)o).ItemsSource = (IEnumerable)e.NewValue));

        public IEnumerable LegendItems
        {
            get { return (IEnumerable)GetValue(LegendItemsProperty); }
            set { SetValue(LegendItemsProperty, value); }
        }
    }
}
