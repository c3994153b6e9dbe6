using System.Windows;
using System.Windows.Controls;
using ProFit.Application.FittingViews.FittingGraphs;

namespace ProFit.Application.FittingViews.Reports.VerificationReport
{
    /// <summary>
    ///     Interaction logic for VerificationReportView.xaml
    /// </summary>
    public partial class VerificationReportView : UserControl
    {
        /// <summary>
        ///     Initializes an instance of the <see cref="VerificationReportView" /> class.
        /// </summary>
        public VerificationReportView()
        {
            // Loads the XAML layout; all report content is bound from the view model.
            InitializeComponent();
        }
    }
}
