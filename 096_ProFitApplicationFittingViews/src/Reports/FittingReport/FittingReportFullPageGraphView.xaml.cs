using System.Windows;
using System.Windows.Controls;
using ProFit.Application.FittingViews.FittingGraphs;
using ProFit.Application.FittingViews.Graphing;


namespace ProFit.Application.FittingViews.Reports.FittingReport;

/// <summary>Interaction logic for FittingReportFullPageGraphView.xaml</summary>
public partial class FittingReportFullPageGraphView
{
    #region Fields (0)

    #endregion Fields

    #region Constructors (1)
    public FittingReportFullPageGraphView() { InitializeComponent(); }

    #endregion Constructors

    #region Methods (1)

    // Public Methods (1) 

    /// <summary>
    /// Updates the legend to list all legend items from graphs on itself or it's
    /// descendants.
    /// </summary>
    public void UpdateLegend()
    {
            // The legend is rebuilt from the single graph and its descendants each time this is
            // called. Call it after the graph has created its legend items.
            legend.LegendItems = new(Graphing.LegendHelper.DiscoverReportLegendItemsOnSelfOrDescendants(graph));
    }

    #endregion Methods
}
