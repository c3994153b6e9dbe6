/*
 * Code-behind for the hearing loss simulator report view; the constructor only loads its
 * XAML-defined content through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace ProFit.Application.CounselingTools.HearingLossSimulatorReport
{
    /// <summary>
    /// Interaction logic for HearingLossSimulatorReportView.xaml
    /// </summary>
    public partial class HearingLossSimulatorReportView : UserControl
    {
        public HearingLossSimulatorReportView()
        {
            InitializeComponent();            
        }
    }
}
