/*
 * Code-behind for a GraphItemsPanel that exposes the X and Y axis label strings and a Y-label flip
 * flag as dependency properties, so the XAML can bind to them and hosts can set them. The
 * constructor only loads the markup.
 */
namespace ProFit.Application.FittingViews.FittingGraphs
{
    using global::ProFit.Application.FittingViews.Graphing;
    using System.Windows;

    /// <summary>
    /// Interaction logic for AxisLabels.xaml.cs
    /// </summary>
    public partial class AxisLabels : GraphItemsPanel
    {
        #region Public Properties
        public string XLabel
        {
            get
            {
                return (string)GetValue(XLabelProperty);
            }

            set
            {
                SetValue(XLabelProperty, value);
            }
        }

        public string YLabel
        {
            get
            {
                return (string)GetValue(YLabelProperty);
            }

            set
            {
                SetValue(YLabelProperty, value);
            }
        }

        /// <summary>
        /// Reads FlipYLabelProperty, whose registered default is true, so an instance that never
        /// sets or binds it reads true.
        /// </summary>
        public bool FlipYLabel
        {
            get
            {
                return (bool)GetValue(FlipYLabelProperty);
            }

            set
            {
                SetValue(FlipYLabelProperty, value);
            }
        }
        #endregion
        #region Public Fields
        /// <summary>
        /// The two label properties register without metadata, so each reads null until a value is
        /// set or bound.
        /// </summary>
        public static readonly DependencyProperty XLabelProperty =
            DependencyProperty.Register("XLabel", typeof(string), typeof(AxisLabels));
        public static readonly DependencyProperty YLabelProperty =
            DependencyProperty.Register("YLabel", typeof(string), typeof(AxisLabels));
        /// <summary>
        /// FrameworkPropertyMetadata(true) supplies the default here; the getter's bool cast relies
        /// on the value never being null.
        /// </summary>
        public static readonly DependencyProperty FlipYLabelProperty =
            DependencyProperty.Register("FlipYLabel", typeof(bool), typeof(AxisLabels), new FrameworkPropertyMetadata(true));
        #endregion

        #region Constructor
        public AxisLabels()
        {
            this.InitializeComponent();
        }
        #endregion
    }
}
