/*
 * Code-behind for the audible indicators subsection view; its constructor only loads the
 * XAML-defined layout.
 */
#nullable enable

using System.Windows.Controls;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide.Sections.Indicators.SubSections
{
    public partial class AudibleIndicatorsSubSectionView : UserControl
    {
        public AudibleIndicatorsSubSectionView()
        {
            InitializeComponent();
        }
    }
}
