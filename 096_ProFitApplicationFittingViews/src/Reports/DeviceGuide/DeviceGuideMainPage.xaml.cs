/*
 * Code-behind for the main page UserControl. Its constructor only calls InitializeComponent, so
 * layout and bindings come from the XAML, and the data context comes from whoever hosts the
 * control.
 */
using System.Windows.Controls;
using ProFit.Application.FittingViews.Reports.DeviceGuide.Enums;
using Zenrovio.Shared.Framework.MVVM;
using System.Windows;
using Zenrovio.Shared.Controls.WPF.HTMLTextBlock;
using Zenrovio.Shared.Controls.WPF.Extensions;
using ProFit.Application.FittingViews.Reports.DeviceGuide.DeviceFeatures;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide
{
    /// <summary>
    /// Interaction logic for DeviceGuideMainPage.xaml
    /// </summary>
    public partial class DeviceGuideMainPage : UserControl
    {
        public DeviceGuideMainPage()
        {
            InitializeComponent();
        }
    }
}
