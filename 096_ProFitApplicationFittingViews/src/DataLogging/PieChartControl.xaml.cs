/*
 * User control code-behind that loads its XAML and exposes a LegendAlignment dependency property,
 * defaulting to LegendAlignment.Left, for that XAML or its users to bind.
 */
using System.Windows;
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.DataLogging
{
    public partial class PieChartControl : UserControl
    {
        public static readonly DependencyProperty LegendAlignmentProperty = DependencyProperty.Register("LegendAlignment", typeof(LegendAlignment), typeof(PieChartControl), new PropertyMetadata(LegendAlignment.Left));

        public PieChartControl()
        {
            InitializeComponent();
        }

        public LegendAlignment LegendAlignment
        {
            get { return (LegendAlignment)GetValue(LegendAlignmentProperty); }
            set { SetValue(LegendAlignmentProperty, value); }
        }
    }
}
