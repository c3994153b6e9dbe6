/*
 * Hosts the verify-comfort graph; on mouse down it clears the selected indices of the
 * VerifyComfort data on the FittingGraphViewModel set as its data context.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ProFit.Application.FittingViews.Graphing;

namespace ProFit.Application.FittingViews.FittingGraphs
{
    /// <summary>
    /// Interaction logic for VerifyComfortFittingGraph.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class VerifyComfortFittingGraph : UserControl
    {
        public VerifyComfortFittingGraph()
        {
            InitializeComponent();
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The type check makes the handler do nothing for a null or other data context, so the
            // cast after it cannot throw.
            if (DataContext is FittingGraphViewModel)
                ((FittingGraphViewModel)DataContext).VerifyComfort.ClearAllSelectedIndices();
        }
    }
}
