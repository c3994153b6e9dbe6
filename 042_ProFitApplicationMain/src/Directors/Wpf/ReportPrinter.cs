/*
 * Prints a report. After the print engine confirms, the build-and-print work runs behind a
 * UI-blocking dialog that shows a "preparing" message. That work builds report data sized to the
 * printable area and wraps each page's content in a ReportPage that shares the director's header
 * view model. All pages then go to PrintUtils, which adds margins and prints. Content view models
 * are switched on for the print, and any still active are switched off in a finally block, even if
 * printing throws.
 */
using ProFit.Application.FittingViews.Reports;
using ProFit.Application.FittingViews.Reports.Header;
using ProFit.Application.Main.Dialogs.UiBlocking;
using ProFit.Application.Main.Printing;
using ProFit.Framework.Components;
using System.Collections.Generic;
using System.Linq;
using System.Windows;


namespace ProFit.Application.Main.Directors.Wpf
{
    class ReportPrinter
    {
        private IReportDirector _reportDirector;
        private IPrintEngine _printEngine;

        public ReportPrinter(IReportDirector report, IPrintEngine printEngine)
        {
            _reportDirector = report;
            _printEngine = printEngine;
        }

        /// <summary>
        /// Returns false and does nothing when the print engine's confirmation returns false.
        /// Otherwise it returns true after handing InternalPrint to the blocking dialog, so the
        /// result reflects only the confirmation and not whether printing succeeded.
        /// </summary>
        public bool PrintReport()
        {
            if (!_printEngine.ConfirmPrint())
            {
                return false;
            }

            UiBlockingDialogDirector.BlockUiAndExecuteAction(new WPFDialog(), InternalPrint, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Report_Preparing));

            return true;
        }

        private void InternalPrint()
        {
            Size printableArea = _printEngine.GetPrintableArea();
            // The report is laid out in an area 96 smaller in each dimension than the printable
            // area; for example, 800 x 1000 becomes 704 x 904.
            _reportDirector.BuildReportData(new Size(printableArea.Width - 96, printableArea.Height - 96));

            ReportHeaderViewModel reportHeaderViewModel = _reportDirector.ReportHeaderViewModel;
            reportHeaderViewModel.Title = _reportDirector.PageTitle;

            var pageViewModels = _reportDirector.PageViewModels;
            var printingElements = new List<FrameworkElement>();
            try
            {
                foreach (ReportPageViewModel pageViewModel in pageViewModels)
                {
                    var contentViewModel = pageViewModel.ContentViewModel;
                    // Only a content view model that exists and is inactive is switched on; a null
                    // one is skipped, because null == false evaluates to false.
                    if (contentViewModel?.IsActive == false)
                    {
                        contentViewModel.IsActive = true;
                    }

                    pageViewModel.Content.DataContext = _reportDirector.GetDataContext(pageViewModel);

                    // Every page gets the same header view model as its DataContext, so each
                    // printed page shows the title set above.
                    ReportPage reportPage = new ReportPage(pageViewModel.Content) { DataContext = reportHeaderViewModel };

                    printingElements.Add(reportPage);
                    _reportDirector.BeforePrinting(pageViewModels);
                }

                PrintUtils.AddWpfMarginsAndPrint(_printEngine, _reportDirector.Description, printingElements.ToArray());
            }
            finally
            {
                // Reads the director's PageViewModels again and turns off any active content view
                // model, including one that was already active before printing began.
                foreach (ReportPageViewModel pageViewModel in _reportDirector.PageViewModels)
                {
                    if (pageViewModel.ContentViewModel?.IsActive == true)
                    {
                        pageViewModel.ContentViewModel.IsActive = false;
                    }
                }
            }
        }
    }
}
