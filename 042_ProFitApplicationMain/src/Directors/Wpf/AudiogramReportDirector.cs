/*
 * Builds and prints a one-page report for the current office system audiogram. BuildReportData
 * must run before the page and header properties hold anything. It clears the pages, picks a
 * session date, and creates the header view model and the single page. PrintReport passes this
 * director to a ReportPrinter as its report source.
 */
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.Reports;
using ProFit.Application.FittingViews.Reports.Header;
using ProFit.Application.GlobalViews.AudiogramReport;
using ProFit.Application.MVC;
using ProFit.Framework.Components;
using ProFit.Application.Main.Printing;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ProFit.Application.Main.Directors.Wpf
{
    public class AudiogramReportDirector: Director, IReportDirector
    {
        /// <summary>
        /// Filled only by BuildReportData and exposed read-only through PageViewModels.
        /// </summary>
        protected List<ReportPageViewModel> _pageViewModels;
        protected ReportHeaderViewModel _reportHeaderViewModel;

        public string Description
        {
            get { return "!Report"; }
        }

        public AudiogramReportDirector()
        {
            _pageViewModels = new List<ReportPageViewModel>();
        }

        public string PageTitle
        {
            get { return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.AudiogramReportCaption); }
        }

        public ReadOnlyCollection<ReportPageViewModel> PageViewModels
        {
            // AsReadOnly wraps the live list, so pages added by a later BuildReportData call show
            // through an earlier returned collection.
            get { return _pageViewModels.AsReadOnly(); }
        }

        public ReportHeaderViewModel ReportHeaderViewModel
        {
            get { return _reportHeaderViewModel; }
        }

        protected ReportPageViewModel GetPageViewModel()
        {
            var viewModel = new AudiogramReportViewModel();
            var view = new AudiogramReportView();

            // ContentViewModel is the object that GetDataContext later returns as the page's data
            // context.
            return new ReportPageViewModel
            {
                Content = new AudiogramReportView(),
                ContentViewModel = viewModel
            };
        }

        public bool PrintReport(IPrintEngine printEngine)
        {
            var printer = new ReportPrinter(this, printEngine);
            return printer.PrintReport();
        }

        public object GetDataContext(ReportPageViewModel reportPageViewModel)
        {
            return reportPageViewModel.ContentViewModel;
        }

        public CommonReportData GetCommonReportData()
        {
            var service = ProFit.Framework.Configuration.VersionNumberProvider.Instance;
            var commonReportData = FittingController.GetCommonReportData(model: null, versionNumberProvider: service, getReportHeaderImage: ReportHeaderWpfImageProvider.GetReportHeaderImage);

            // The report uses the date of the test rather than another date.
            commonReportData.UseDateOfTest = true;

            return commonReportData;
        }

        /// <summary>
        /// Left empty because no page needs changes before printing.
        /// </summary>
        public void BeforePrinting(IEnumerable<ReportPageViewModel> viewModels)
        {
        }

        public void BuildReportData(System.Windows.Size availableContentArea)
        {
            // The list is cleared first so repeated builds produce one page instead of adding
            // another each time.
            _pageViewModels.Clear();

            var currentAudiogram = AudiogramManager.Instance.CurrentOfficeSystemAudiogram;
            // A value of MinValue counts as unset, so the date falls back from the modified time
            // to the creation time and then to the current time. An audiogram that was never
            // modified uses its creation time, and one with neither stamp uses now.
            var sessionDate = currentAudiogram.ModifiedTimestampUtc ?? System.DateTime.MinValue;
            if (sessionDate == System.DateTime.MinValue)
            {
                sessionDate = currentAudiogram.CreateDateUtc;
            }

            if (sessionDate == System.DateTime.MinValue)
            {
                sessionDate = System.DateTime.Now;
            }

            _reportHeaderViewModel = new ReportHeaderViewModel(new AudiogramReportHeaderDataProvider(sessionDate: sessionDate))
            {
                Title = PageTitle
            };

            _pageViewModels.Add(GetPageViewModel());
        }
    }
}
