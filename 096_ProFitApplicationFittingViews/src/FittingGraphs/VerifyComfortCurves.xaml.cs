/*
 * Code-behind for a graph panel that loads its markup and then gives the two min-max curve paths
 * their translated legend texts and sort orders.
 */
using ProFit.Application.FittingViews.Graphing;
using ProFit.Framework.Components;
using ProFitStringEnums;

namespace ProFit.Application.FittingViews.FittingGraphs
{
    public partial class VerifyComfortCurves: GraphItemsPanel
    {
        public VerifyComfortCurves()
        {
            InitializeComponent();
            // InitializeComponent must run first, since it creates the named curve controls used
            // here.
            LegendHelper.SetLegendText(_fiftyCurveControl.MinMaxPath, UITranslator.GetString( ProFitStringKeys.LegendUncomfortableFirst50th ) );
            LegendHelper.SetLegendSortOrder(_fiftyCurveControl.MinMaxPath,200);

            LegendHelper.SetLegendText( _ninetyCurveControl.MinMaxPath, UITranslator.GetString( ProFitStringKeys.LegendAboveAverageFirst95th ) );
            LegendHelper.SetLegendSortOrder( _ninetyCurveControl.MinMaxPath, 220 );
        }
    }
}
