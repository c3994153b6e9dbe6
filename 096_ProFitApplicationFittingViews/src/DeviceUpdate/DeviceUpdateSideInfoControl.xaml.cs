/*
 * Code-behind that only loads this control's XAML layout through InitializeComponent.
 */
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.DeviceUpdate
{
    public partial class DeviceUpdateSideInfoControl : UserControl
    {
        public DeviceUpdateSideInfoControl()
        {
            InitializeComponent();
        }
    }
}
