/*
 * Code-behind for a WPF UserControl whose constructor only calls InitializeComponent, which loads
 * the control's XAML markup; it adds no logic of its own.
 */
using ProFit.Application.FittingViews.Reports.DeviceGuide.Sections.TipsForSuccess;
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide.Sections.TipsForSuccess
{
    /// <summary>
    /// Interaction logic for TipsForSuccessSectionView.xaml
    /// </summary>
    public partial class TipsForSuccessSectionView : UserControl
    {
        public TipsForSuccessSectionView()
        {
            InitializeComponent();
        }

    }
}
