/*
 * Hosts the device name editor and moves keyboard focus into its name text box once the control
 * has loaded.
 */
namespace ProFit.Application.Main.Dialogs.UserPreferences.Wpf;

using System.Windows;
using System.Windows.Controls;

/// <summary>
/// Interaction logic for EditDeviceNameView.xaml
/// </summary>
public partial class EditDeviceNameView : UserControl
{
    public EditDeviceNameView()
    {
        InitializeComponent();
        Loaded += (object o, RoutedEventArgs args) => deviceNameTextBox.Focus();
    }
}
