/*
 * Code-behind for a graph items panel; the constructor only loads its markup.
 */
using ProFit.Application.FittingViews.Graphing;

namespace ProFit.Application.FittingViews.FittingGraphs
{
    public partial class TargetCurves : GraphItemsPanel
    {
        public TargetCurves()
        {
            InitializeComponent();
        }
    }
}
