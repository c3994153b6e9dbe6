/*
 * Hosts the music bar graph; on mouse down it calls ClearAllSelections on the MusicBars of the
 * FittingGraphViewModel set as its data context.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;
using System.Windows.Input;

namespace ProFit.Application.FittingViews.FittingGraphs
{
    /// <summary>
    /// Interaction logic for MusicGraph.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class MusicGraph : UserControl
    {
        public MusicGraph()
        {
            InitializeComponent();
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The as-cast gives null for any other data context, so the handler does nothing then.
            var mainWindow = DataContext as FittingGraphViewModel;
            mainWindow?.MusicBars.ClearAllSelections();
        }
    }
}
