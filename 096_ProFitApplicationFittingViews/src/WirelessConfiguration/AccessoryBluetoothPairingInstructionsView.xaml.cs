/*
 * Code-behind for the Bluetooth pairing instructions view; construction only loads the markup,
 * which defines all of its content and behavior.
 */
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.WirelessConfiguration
{
  /// <summary>
  /// Interaction logic for AccessoryBluetoothPairingInstructionsView.xaml
  /// </summary>
  public partial class AccessoryBluetoothPairingInstructionsView : UserControl
  {
    public AccessoryBluetoothPairingInstructionsView()
    {
      InitializeComponent();
    }
  }
}
