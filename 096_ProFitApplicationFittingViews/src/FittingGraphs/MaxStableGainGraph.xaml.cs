using System.Windows.Controls;

using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.FittingGraphs
{
    /// <summary>
    /// Interaction logic for MaxStableGainGraph.xaml
    /// </summary>
    public partial class MaxStableGainGraph : UserControl
    {
        /// <summary>
        /// The XAML holds the graph, its labels and button panels, with no click handler, so
        /// selections here are not cleared on click.
        /// </summary>
        public MaxStableGainGraph()
        {
            InitializeComponent();
        }
    }
}
