/*
 * Report version of the fitting graph. It exposes the legend items found on its graph control or
 * any element inside it.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

using ProFit.Application.FittingViews.Graphing;


namespace ProFit.Application.FittingViews.FittingGraphs
{
    /// <summary>
    /// Interaction logic for FittingReportGraph.xaml
    /// </summary>
    public partial class FittingReportGraph : UserControl
    {
        public FittingReportGraph()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Rebuilt on every get by walking _graphControl and its descendants, so it reflects the
        /// current tree and is never cached.
        /// </summary>
        public IReadOnlyList<LegendItemWrapper> LegendItems
        {
            get
            {
                return LegendHelper.DiscoverLegendItemsOnSelfOrDescendants(_graphControl);
            }
        }
    }
}
