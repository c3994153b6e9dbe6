/*
 * Code-behind for a legend user control that exposes its groups of legend items as the bindable
 * LegendItems dependency property.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using ProFit.Application.FittingViews.Graphing;

namespace ProFit.Application.FittingViews.FittingGraphs
{
    public partial class ReportLegend : UserControl
    {
        public ReportLegend()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The wrapper only forwards to the dependency property, so a binding that sets the value
        /// goes straight through SetValue and bypasses this setter.
        /// </summary>
        public ObservableCollection<LegendItemGroup> LegendItems
        {
            get { return (ObservableCollection<LegendItemGroup>)GetValue( LegendItemsProperty ); }
            set { SetValue( LegendItemsProperty, value ); }
        }

        /// <summary>
        /// Defaults to null, so LegendItems returns null until a collection is assigned or bound.
        /// </summary>
        public static readonly DependencyProperty LegendItemsProperty =
            DependencyProperty.Register( "LegendItems",
                                         typeof( ObservableCollection<LegendItemGroup> ),
                                         typeof( ReportLegend ),
                                         new UIPropertyMetadata( null ) );
    }
}
