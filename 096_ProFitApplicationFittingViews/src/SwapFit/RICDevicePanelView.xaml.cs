/*
 * Code-behind for the RIC device panel user control; construction only loads the XAML layout.
 */
namespace ProFit.Application.FittingViews.SwapFit
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for RICDevicePanelView.xaml
    /// </summary>
    public partial class RICDevicePanelView : UserControl
    {
        public RICDevicePanelView()
        {
            InitializeComponent();
        }
    }
}
