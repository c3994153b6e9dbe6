/*
 * Code-behind for the Device Guide's device information section; the constructor only loads the
 * XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide.Sections.DeviceInformation
{
    public partial class DeviceInformationSectionView : UserControl
    {
        public DeviceInformationSectionView()
        {
            InitializeComponent();
        }
    }
}
