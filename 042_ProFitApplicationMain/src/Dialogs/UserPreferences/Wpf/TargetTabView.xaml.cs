/*
 * Code-behind for the target tab view that keeps a clicked toggle button checked.
 */
using System.Windows.Controls;

namespace ProFit.Application.Main.Dialogs.UserPreferences.Wpf
{
    /// <summary>
    /// Interaction logic for TargetTabView.xaml
    /// </summary>
    public partial class TargetTabView : UserControl
    {
        public TargetTabView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Rechecks the clicked button, so a click never leaves it unchecked.
        /// </summary>
        private void ToggleButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
	        ((System.Windows.Controls.Primitives.ToggleButton)sender).IsChecked = true;
        }
    }
}
