/*
 * Code-behind for a WPF user control that only loads its XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.Memories
{
    public partial class AdditionalConfigurationOptionsPanel : UserControl
    {
        public AdditionalConfigurationOptionsPanel()
        {
            InitializeComponent();
        }
    }
}
