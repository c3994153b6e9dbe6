/*
 * Code-behind for a WPF panel that closes each of its two combo boxes' drop-down lists whenever
 * that box's data context changes. As a result, a list opened for one item does not stay open
 * after the box is rebound.
 */
using System.Windows;
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.Memories
{
    public partial class ConfigurePhoneAndLoopOptionsPanel : UserControl
    {
        public ConfigurePhoneAndLoopOptionsPanel()
        {
            InitializeComponent();
        }

        private void envCombo_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            (sender as ComboBox).IsDropDownOpen = false;
        }

        private void receiveSignalEnvCombo_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            (sender as ComboBox).IsDropDownOpen = false;
        }
    }
}
