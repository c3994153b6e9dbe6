/*
 * Code-behind for the NuanceTableMic device-guide page; its constructor only calls
 * InitializeComponent to load the page's XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide.WirelessAccessories
{
    /// <summary>
    /// Interaction logic for NuanceTableMicPageView.xaml
    /// </summary>
    public partial class NuanceTableMicPageView : UserControl
    {
        public NuanceTableMicPageView()
        {
            InitializeComponent();
        }
    }
}
