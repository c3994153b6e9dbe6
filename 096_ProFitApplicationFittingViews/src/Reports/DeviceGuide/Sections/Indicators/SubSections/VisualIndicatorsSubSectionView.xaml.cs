/*
 * Code-behind for the Device Guide's visual indicators subsection; the constructor only loads the
 * XAML layout.
 */
using System.Windows.Controls;

#pragma warning disable 1591
namespace ProFit.Application.FittingViews.Reports.DeviceGuide.Sections.Indicators.SubSections
{
    public partial class VisualIndicatorsSubSectionView : UserControl
    {
        public VisualIndicatorsSubSectionView()
        {
            InitializeComponent();
        }
    }
}
