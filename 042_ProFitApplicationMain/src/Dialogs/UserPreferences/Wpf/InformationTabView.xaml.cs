/*
 * Code-behind for the information preferences tab. Its only logic keeps any clicked toggle button
 * checked, so a click can select it but never clear it.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ProFit.Application.Main.Dialogs.UserPreferences.Wpf
{
    /// <summary>
    /// Interaction logic for InformationTabView.xaml
    /// </summary>
    public partial class InformationTabView : UserControl
    {
        public InformationTabView()
        {
            InitializeComponent();
        }

        private void ToggleButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            (sender as ToggleButton).IsChecked = true;
        }
    }
}
