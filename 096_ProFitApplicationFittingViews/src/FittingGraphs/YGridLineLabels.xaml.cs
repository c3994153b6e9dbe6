/*
 * Y-axis label panel configured through four dependency properties: the values to label, whether
 * labels are flipped, whether a plus sign is shown, and an audiometer flag. Each property has a
 * default, and each can be set or bound.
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
    /// Interaction logic for YGridLineLabels.xaml
    /// </summary>
    public partial class YGridLineLabels : GraphItemsPanel
    {
        /// <summary>
        /// The default is 18 values from -20 to 150 in steps of 10, identical to the YGridLines
        /// default, so the labels and lines match when both keep their defaults.
        /// </summary>
        public static readonly DependencyProperty MajorValuesProperty = DependencyProperty.Register(nameof(MajorValues), typeof(DoubleCollection), typeof(YGridLineLabels), new FrameworkPropertyMetadata(new DoubleCollection { -20, -10, 0, 10, 20, 30, 40, 50, 60, 70, 80, 90, 100, 110, 120, 130, 140, 150}));
        /// <summary>
        /// Flipping is on by default; the plus sign and audiometer flags are off.
        /// </summary>
        public static readonly DependencyProperty FlipLabelsProperty = DependencyProperty.Register(nameof(FlipLabels), typeof(bool), typeof(YGridLineLabels), new FrameworkPropertyMetadata(true));
        public static readonly DependencyProperty ShowPlusSignProperty = DependencyProperty.Register(nameof(ShowPlusSign), typeof(bool), typeof(YGridLineLabels), new FrameworkPropertyMetadata(false));
        public static readonly DependencyProperty IsAudiometerProperty = DependencyProperty.Register(nameof(IsAudiometer), typeof(bool), typeof(YGridLineLabels), new FrameworkPropertyMetadata(false));


        public YGridLineLabels()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Replacing this collection changes which values get a label, independent of the matching
        /// YGridLines, so the two need to be kept in step by hand.
        /// </summary>
        public DoubleCollection MajorValues
        {
            get { return (DoubleCollection)GetValue(MajorValuesProperty); }
            set { SetValue(MajorValuesProperty, value); }
        }

        /// <summary>
        /// Each wrapper only reads or writes its dependency property, with no validation or side
        /// effects of its own.
        /// </summary>
        public bool FlipLabels
        {
            get { return (bool)GetValue(FlipLabelsProperty); }
            set { SetValue(FlipLabelsProperty, value); }
        }

        public bool ShowPlusSign
        {
            get { return (bool)GetValue(ShowPlusSignProperty); }
            set { SetValue(ShowPlusSignProperty, value); }
        }

        public bool IsAudiometer
        {
            get { return (bool)GetValue(IsAudiometerProperty); }
            set { SetValue(IsAudiometerProperty, value); }
        }
    }
}
