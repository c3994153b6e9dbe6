using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Zenrovio.Shared.Controls.WPF;
using ProFit.Application.FittingViews.FittingGraphs;
using ProFit.Application.FittingViews.Graphing;


namespace ProFit.Application.FittingViews.Reports.FittingReport;

/// <summary>Interaction logic for FittingReportGraphsView.xaml</summary>
public partial class FittingReportGraphsView
{
    #region Constructors (1)

    public FittingReportGraphsView() { InitializeComponent(); }

    #endregion Constructors

    #region Methods (1)

    // Public Methods (1) 

    /// <summary>
    /// Updates the legend to list all legend items from graphs on itself or it's
    /// descendants.
    /// </summary>
    public void UpdateLegend()
    {
            List<LegendItemGroup> groups = [];
            // Only graphs already in the visual tree are found, so call this after the items have
            // been generated and laid out.
            var graphs = WPFUtilities.FindVisualDescendants<GraphControl>(this.graphs);

            foreach (var graph in graphs) 
            {
                groups.AddRange(Graphing.LegendHelper.DiscoverReportLegendItemsOnSelfOrDescendants(graph));
            }
            // Items are flattened across all graphs and de-duplicated before regrouping, so a
            // curve drawn in several graphs appears once in the shared legend.
            legend.LegendItems = new (Graphing.LegendHelper.GroupAndOrderLegendItems(groups.SelectMany(x => x.LegendItems).Distinct()));
    }

    #endregion Methods
}
