/*
 * Code-behind for the tinnitus copy-settings target match panel; it only loads the XAML-defined
 * content in its constructor.
 */
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.Tinnitus.CopySettingsTargetMatchSection
{
    /// <summary>
    /// Interaction logic for TinnitusCopySettingsTargetMatchPanel.xaml
    /// </summary>
    public partial class TinnitusCopySettingsTargetMatchPanel : UserControl
    {
        public TinnitusCopySettingsTargetMatchPanel()
        {
            InitializeComponent();
        }
    }
}
