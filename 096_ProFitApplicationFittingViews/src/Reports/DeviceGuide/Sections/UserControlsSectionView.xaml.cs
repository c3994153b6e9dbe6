/*
 * Code-behind for the WPF view of the user controls section; its constructor only loads the XAML
 * markup.
 */
using System.Windows.Controls;
using ProFit.Application.FittingViews.Reports.DeviceGuide.Sections.UserControls;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide.Sections
{
    /// <summary>
    /// Interaction logic for UserControlsSectionView.xaml
    /// </summary>
    public partial class UserControlsSectionView : UserControl
    {
        public UserControlsSectionView()
        {
            InitializeComponent();
        }
    }
}
