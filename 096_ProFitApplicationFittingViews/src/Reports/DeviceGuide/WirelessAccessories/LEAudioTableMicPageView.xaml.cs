/*
 * Code-behind for the LE Audio table microphone page view, which only loads its markup via
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide.WirelessAccessories
{
    /// <summary>
    /// Interaction logic for LEAudioTableMicPageView.xaml
    /// </summary>
    public partial class LEAudioTableMicPageView : UserControl
    {
        public LEAudioTableMicPageView()
        {
            InitializeComponent();
        }
    }
}
