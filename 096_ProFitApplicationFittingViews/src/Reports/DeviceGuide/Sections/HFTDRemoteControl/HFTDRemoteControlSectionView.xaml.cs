/*
 * Code-behind for the Device Guide's HFTD remote control section; the constructor only loads the
 * XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide.Sections.HFTDRemoteControl
{
    public partial class HFTDRemoteControlSectionView : UserControl
    {
        public HFTDRemoteControlSectionView()
        {
            InitializeComponent();
        }
    }
}
