using System.Windows;
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.Reports.Header
{
    /// <summary>
    ///     Interaction logic for ReportHeaderView.xaml
    /// </summary>
    public partial class ReportHeaderView : UserControl
    {
        /// <summary>
        ///     Initializes an instance of the <see cref="ReportHeaderView" /> class.
        /// </summary>
        public ReportHeaderView()
        {
            // Loads the XAML layout; the header content is bound from its view model.
            InitializeComponent();
        }
    }
}
