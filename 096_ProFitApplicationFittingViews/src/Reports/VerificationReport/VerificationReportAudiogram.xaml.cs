/*
 * Code-behind for the verification report audiogram view; it only loads its XAML.
 */
using ProFit.Application.FittingViews.Graphing;

namespace ProFit.Application.FittingViews.Reports.VerificationReport
{
    public partial class VerificationReportAudiogram : System.Windows.Controls.UserControl
    {
        public VerificationReportAudiogram()
        {
            this.InitializeComponent();
        }
    }
}
