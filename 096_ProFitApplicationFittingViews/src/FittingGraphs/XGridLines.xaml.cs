/*
 * X-axis grid line panel whose line positions come from two DoubleCollection dependency
 * properties. Both have defaults and can be replaced by setting or binding them.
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
    /// Interaction logic for XGridLines.xaml
    /// </summary>
    public partial class XGridLines : GraphItemsPanel
    {
        /// <summary>
        /// The major default has 7 values, each double the previous, from 125 up to 8000. The minor
        /// default holds 750, 1500, 3000 and 6000. These defaults apply to every instance that does
        /// not set the property.
        /// </summary>
        public static readonly DependencyProperty MajorValuesProperty = DependencyProperty.Register(nameof(MajorValues), typeof(DoubleCollection), typeof(XGridLines), new FrameworkPropertyMetadata(new DoubleCollection { 125, 250, 500, 1000, 2000, 4000, 8000}));
        public static readonly DependencyProperty MinorValuesProperty = DependencyProperty.Register(nameof(MinorValues), typeof(DoubleCollection), typeof(XGridLines), new FrameworkPropertyMetadata(new DoubleCollection { 750, 1500, 3000, 6000 }));


        public XGridLines()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The CLR wrappers only call GetValue and SetValue, so bindings and styles that go
        /// straight to the dependency property bypass any code added here.
        /// </summary>
        public DoubleCollection MajorValues
        {
            get { return (DoubleCollection)GetValue(MajorValuesProperty); }
            set { SetValue(MajorValuesProperty, value); }
        }
        public DoubleCollection MinorValues
        {
            get { return (DoubleCollection)GetValue(MinorValuesProperty); }
            set { SetValue(MinorValuesProperty, value); }
        }
    }
}
