/*
 * Hosts a given UI element as a report page, adding it to reportContent after XAML initialization.
 */
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.Reports
{
    public partial class ReportPage : UserControl
    {
        public ReportPage(System.Windows.UIElement content)
        {
            InitializeComponent();
            this.reportContent.Children.Add(content);
        }
    }
}
