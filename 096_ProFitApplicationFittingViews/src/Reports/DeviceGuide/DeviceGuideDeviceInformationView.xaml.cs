/*
 * Code-behind for a WPF UserControl whose constructor only loads its XAML through
 * InitializeComponent, leaving all content to the markup.
 */
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide
{
    /// <summary>
    /// Interaction logic for DeviceGuideDeviceInformationView.xaml
    /// </summary>
    public partial class DeviceGuideDeviceInformationView : UserControl
    {
        public DeviceGuideDeviceInformationView()
        {
            InitializeComponent();
        }
    }
}
