/*
 * Code-behind for the T2 remote control section view; the constructor only loads the XAML-defined
 * content through InitializeComponent.
 */
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide.Sections.T2RemoteControl
{
    /// <summary>
    /// Interaction logic for T2RemoteControlSectionView.xaml
    /// </summary>
    public partial class T2RemoteControlSectionView : UserControl
    {
        public T2RemoteControlSectionView()
        {
            InitializeComponent();
        }
    }
}
