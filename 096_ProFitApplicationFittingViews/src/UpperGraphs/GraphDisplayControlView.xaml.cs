/*
 * Code-behind for the graph display control; the constructor only loads the XAML-defined layout.
 */
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.UpperGraphs
{
    /// <summary>
    /// Interaction logic for GraphDisplayControlView.xaml
    /// </summary>
    public partial class GraphDisplayControlView : UserControl
    {
        public GraphDisplayControlView()
        {
            InitializeComponent();
        }
    }
}
