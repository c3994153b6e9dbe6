/*
 * Code-behind for a user control whose constructor only loads its XAML-defined content through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.DataLogging
{
    /// <summary>
    /// Interaction logic for AverageGainAdaptationPanel.xaml
    /// </summary>
    public partial class AverageGainAdaptationPanel : UserControl
    {
        public AverageGainAdaptationPanel()
        {
            InitializeComponent();
        }
        
    }
}
