/*
 * Code-behind for a graph items panel that adds a bindable MajorValues collection, whose default
 * holds frequencies that double from 125 to 8000.
 */
using System.Windows;
using System.Windows.Media;
using ProFit.Application.FittingViews.Graphing;

namespace ProFit.Application.FittingViews.FittingGraphs
{
    public partial class XGridLineLabels : GraphItemsPanel
    {
        /// <summary>
        /// The default collection is a single object shared by every instance that does not assign
        /// its own MajorValues.
        /// </summary>
        public static readonly DependencyProperty MajorValuesProperty =
            DependencyProperty.Register( "MajorValues", typeof( DoubleCollection ), typeof( XGridLineLabels ),
                                         new FrameworkPropertyMetadata{ DefaultValue = new DoubleCollection { 125, 250, 500, 1000, 2000, 4000, 8000 } } );

        public XGridLineLabels()
        {
            InitializeComponent();
        }

        public DoubleCollection MajorValues
        {
            get { return (DoubleCollection)GetValue( MajorValuesProperty ); }
            set { SetValue( MajorValuesProperty, value ); }
        }
    }
}
