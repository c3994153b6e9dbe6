/*
 * Code-behind for the phone compatibility section view; the constructor only loads the
 * XAML-defined content through InitializeComponent.
 */
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide.Sections.PhoneCompatibility
{
    /// <summary>
    /// Interaction logic for PhoneCompatibilitySectionView.xaml
    /// </summary>
    public partial class PhoneCompatibilitySectionView : UserControl
    {
        public PhoneCompatibilitySectionView()
        {
            InitializeComponent();
        }
    }
}
