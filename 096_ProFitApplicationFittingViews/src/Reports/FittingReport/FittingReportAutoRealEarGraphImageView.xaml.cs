/*
 * Code-behind for the Auto Real Ear graph image user control; its constructor only builds the XAML
 * content and leaves the data to bindings.
 */
using System.Windows;
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.Reports.FittingReport
{
    /// <summary>
    /// Interaction logic for FittingReportAutoRealEarGraphImageView.xaml
    /// </summary>
    public partial class FittingReportAutoRealEarGraphImageView : UserControl
    {
        public FittingReportAutoRealEarGraphImageView()
        {
            InitializeComponent();
        }
    }
}
