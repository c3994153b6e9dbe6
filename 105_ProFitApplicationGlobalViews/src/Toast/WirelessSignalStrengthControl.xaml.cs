/*
 * Code-behind for the wireless signal strength user control; the constructor only loads the markup
 * defined in its XAML.
 */
using System.Windows.Controls;

namespace ProFit.Application.GlobalViews.Toast
{
    /// <summary>
    /// Interaction logic for WirelessSignalStrengthControl.xaml
    /// </summary>
    public partial class WirelessSignalStrengthControl : UserControl
    {
        public WirelessSignalStrengthControl()
        {
            InitializeComponent();
        }
    }
}
