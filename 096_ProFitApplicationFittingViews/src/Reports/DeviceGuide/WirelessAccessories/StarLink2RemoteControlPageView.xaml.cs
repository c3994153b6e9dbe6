/*
 * Code-behind for the StarLink2 remote control device-guide page; its constructor only calls
 * InitializeComponent to load the page's XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide.WirelessAccessories
{
    /// <summary>
    /// Interaction logic for StarLink2RemoteControlPageView.xaml
    /// </summary>
    public partial class StarLink2RemoteControlPageView : UserControl
    {
        public StarLink2RemoteControlPageView()
        {
            InitializeComponent();
        }
    }
}
