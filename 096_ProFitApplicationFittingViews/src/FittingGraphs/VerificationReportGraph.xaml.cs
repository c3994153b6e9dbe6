/*
 * Hosts the verification report graph and exposes the legend items that LegendHelper finds on its
 * inner graph control or the elements below it.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

using ProFit.Application.FittingViews.Graphing;

namespace ProFit.Application.FittingViews.FittingGraphs
{
    /// <summary>
    /// Interaction logic for VerificationReportGraph.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class VerificationReportGraph : UserControl
    {
        public VerificationReportGraph()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Nothing is cached here: each read of this property calls the helper again.
        /// </summary>
        public IReadOnlyList<LegendItemWrapper> LegendItems => LegendHelper.DiscoverLegendItemsOnSelfOrDescendants(_graphControl);
    }
}
