/*
 * Code-behind for the Bluetooth communication view; it only loads the XAML-defined content through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace ProFit.Application.FittingViews.BluetoothCommunication
{
    /// <summary>
    /// Interaction logic for BluetoothCommunicationView.xaml
    /// </summary>
    public partial class BluetoothCommunicationView : UserControl
    {
        public BluetoothCommunicationView()
        {
            InitializeComponent();
        }
    }
}
