/*
 * Code-behind for the program section view; the constructor only loads the XAML-defined content
 * through InitializeComponent.
 */
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide.Sections.Programs
{
    /// <summary>
    /// Interaction logic for ProgramSectionView.xaml
    /// </summary>
    public partial class ProgramSectionView : UserControl
    {
        public ProgramSectionView()
        {
            InitializeComponent();
        }
    }
}
