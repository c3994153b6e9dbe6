/*
 * Code-behind for the verification report captures view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.Reports.VerificationReport
{
    public partial class VerificationReportCaptures : UserControl
    {
        public VerificationReportCaptures()
        {
            this.InitializeComponent();
        }
    }
}
