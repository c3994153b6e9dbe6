using ProFit.Application.FittingViews.Reports;
using ProFit.Application.FittingViews.Reports.Header;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

namespace ProFit.Application.Main.Directors.Wpf
{
    /// <summary>
    /// ProFit Reports are WPF only, so this interface meets the unique needs of Reports,
    /// which subtly differs from normal MVC.
    /// </summary>
    public interface IReportDirector
    {
        /// <summary>
        /// Brief description of the report data and usage.
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Title displayed at the top of the printed page.
        /// </summary>
        string PageTitle { get; }

        /// <summary>
        /// Provides the controller a handle into view model for hooking to the view content.
        /// </summary>
        object GetDataContext(ReportPageViewModel ReportPageViewModel);

        /// <summary>
        /// Given a collection of ReportPageViewModel's, allows the print system to perform one last step
        /// before printing and/or displaying as a print preview. Will throw an exception if
        /// report pages haven't been built yet.
        /// </summary>
        void BeforePrinting(IEnumerable<ReportPageViewModel> ViewModels);

        // Direct call to Build report doesn't work since it requires a SystemResources.MessageFontSizeKey
        // resource when building the items.
        ReadOnlyCollection<ReportPageViewModel> PageViewModels { get; }

        // Direct call to Build report doesn't work since it requires a SystemResources.MessageFontSizeKey
        // resource when building the items.
        ReportHeaderViewModel ReportHeaderViewModel { get; }

        /// <summary>
        /// Build the pages with the data up front and then use the reports view model to get view pages.
        /// </summary>
        void BuildReportData(Size availableContentArea);
    }
}
