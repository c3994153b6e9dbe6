/*
 * Y-axis grid line panel whose line positions come from a single MajorValues dependency property.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;

using ProFit.Application.FittingViews.Graphing;


namespace ProFit.Application.FittingViews.FittingGraphs
{
    /// <summary>
    /// Interaction logic for YGridLines.xaml
    /// </summary>
    public partial class YGridLines : GraphItemsPanel
    {
        /// <summary>
        /// The default places 18 lines from -20 to 150 in steps of 10, matching the YGridLineLabels
        /// default. Changing one without the other misaligns lines and labels.
        /// </summary>
        public static readonly DependencyProperty MajorValuesProperty = DependencyProperty.Register(nameof(MajorValues), typeof(DoubleCollection), typeof(YGridLines), new FrameworkPropertyMetadata(new DoubleCollection { -20, -10, 0, 10, 20, 30, 40, 50, 60, 70, 80, 90, 100, 110, 120, 130, 140, 150}));


        public YGridLines()
        {
            InitializeComponent();
        }

        public DoubleCollection MajorValues
        {
            get { return (DoubleCollection)GetValue(MajorValuesProperty); }
            set { SetValue(MajorValuesProperty, value); }
        }

    }
}
