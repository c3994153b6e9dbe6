/*
 * Pairs a report page's visual element with its view model as two settable properties.
 */
using ProFit.Controls.General.WPF;
using System.Windows;

namespace ProFit.Application.FittingViews.Reports
{
    public class ReportPageViewModel
    {
        public FrameworkElement Content { get; set; }
        public ViewModelBase ContentViewModel { get; set; }
    }
}
