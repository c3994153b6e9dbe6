using System.Windows.Controls;

namespace ProFit.Application.FittingViews.Reports.Header
{
    /// <summary>
    /// Interaction logic for ReportHeaderLogo.xaml
    /// </summary>
    public partial class ReportHeaderLogo : UserControl
    {
        /// <summary>
        /// Initializes an instance of the <see cref="ReportHeaderLogo"/> class.
        /// </summary>
        public ReportHeaderLogo()
        {
            // Loads the XAML layout; content comes from ReportHeaderLogoViewModel.
            InitializeComponent();
        }
    }
}
