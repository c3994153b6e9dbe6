/*
 * Code-behind for the second device guide page. It only loads its XAML layout through
 * InitializeComponent and holds no logic or state.
 */
using System.Windows;
using System.Windows.Controls;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide
{
    /// <summary>
    /// Interaction logic for DeviceGuideSecondPage.xaml
    /// </summary>
    public partial class DeviceGuideSecondPage : UserControl
    {
        public DeviceGuideSecondPage()
        {
            InitializeComponent();
        }
    }
}
