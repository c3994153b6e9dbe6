/*
 * Code-behind for the device access settings view, which forwards clicks on the lock key link to
 * its view model.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ProFit.Application.FittingViews
{
    /// <summary>
    /// Interaction logic for DeviceAccessSettingsView.xaml
    /// </summary>
    public partial class DeviceAccessSettingsView : UserControl
    {
        public DeviceAccessSettingsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// DataContext must be a DeviceAccessSettingsViewModel. Otherwise the cast throws, or a
        /// null context throws NullReferenceException.
        /// </summary>
        private void HALockKeyLink_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ((DeviceAccessSettingsViewModel)DataContext).EditHaLockCodeKey.EditHALockCodeKey();
        }
    }
}
