/*
 * Code-behind for a WPF user control that shows an accessory image with a legend; the constructor
 * only loads the control's XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide.AccessoryImageWithLegend
{
    /// <summary>
    /// Interaction logic for AccessoryImageWithLegendControl.xaml
    /// </summary>
    public partial class AccessoryImageWithLegendControl : UserControl
    {
        public AccessoryImageWithLegendControl()
        {
            InitializeComponent();
        }
    }
}
