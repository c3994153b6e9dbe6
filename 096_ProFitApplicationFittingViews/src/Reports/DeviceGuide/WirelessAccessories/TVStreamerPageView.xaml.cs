using System.Windows;
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide.WirelessAccessories
{
    /// <summary>
    /// Interaction logic for TVStreamerPageView.xaml
    /// </summary>
    public partial class TVStreamerPageView : UserControl
    {
        public TVStreamerPageView()
        {
            // InitializeComponent loads the markup of this page; it must run before anything reads
            // or sets its named elements.
            InitializeComponent();
        }
    }
}
