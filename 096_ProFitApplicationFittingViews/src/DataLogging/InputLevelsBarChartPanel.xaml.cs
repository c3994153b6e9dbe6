/*
 * Code-behind for a WPF user control whose constructor only loads the content declared in its
 * XAML.
 */
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.DataLogging
{
    /// <summary>
    /// Interaction logic for InputLevelsBarChartPanel.xaml
    /// </summary>
    public partial class InputLevelsBarChartPanel : UserControl
    {
        public InputLevelsBarChartPanel()
        {
            InitializeComponent();
        }
    }
}
