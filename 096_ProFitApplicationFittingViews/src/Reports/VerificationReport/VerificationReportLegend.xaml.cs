using System.Windows.Controls;

namespace ProFit.Application.FittingViews.Reports.VerificationReport
{
    /// <summary>
    ///     Interaction logic for VerificationReportLegend.xaml
    /// </summary>
    public partial class VerificationReportLegend : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VerificationReportLegend"/> class.
        /// </summary>
        public VerificationReportLegend()
        {
            // Loads the XAML layout; the legend content comes from the DataContext.
            InitializeComponent();
        }
    }
}
