/*
 * Code-behind for the gain adaptation page; its constructor loads the layout defined in XAML
 * through InitializeComponent.
 */
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.Reports.DataLog
{
    /// <summary>
    /// Interaction logic for DataLogReportGainAdaptationPage.xaml
    /// </summary>
    public partial class DataLogReportGainAdaptationPage : UserControl
    {
        public DataLogReportGainAdaptationPage()
        {
            InitializeComponent();
        }
    }
}
