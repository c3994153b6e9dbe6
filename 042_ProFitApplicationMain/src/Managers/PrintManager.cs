namespace ProFit.Application.Main.Managers
{
    using System.IO;
    using System.Windows;

    using ProFit.Application.FittingLogicCore;
    using ProFit.Application.FittingViews.CustomPrintDialog;
    using ProFit.Application.FittingViews.Reports;
    using ProFit.Application.Main.Printing;
    using ProFit.Application.MVC;
    using ProFit.Application.GlobalViews;

    /// <summary>
    /// Routes every report request through a single lookup of report initializers, so printing,
    /// preview and PDF export produce the same report content.
    /// </summary>
    public class PrintManager : IPrintManager
    {
        public bool Print(Report reportType, ReportOptionsBase options)
        {
            return this.Print(reportType, options, new PrintPrintEngine());
        }

        public bool PrintPreview(Report reportType, ReportOptionsBase options)
        {
            return this.Print(reportType, options, new PrintPreviewPrintEngine());
        }

        /// <summary>
        /// Returns the engine's stream even when no initializer matches, in which case nothing has
        /// been printed into it.
        /// </summary>
        public System.IO.MemoryStream PrintToMemoryStream(Report reportType, ReportOptionsBase options)
        {
            var engine = new PdfPrintEngine();
            var initializer = this.GetReportPrintInitializer(reportType, options);
            initializer?.Print(engine);
            return engine.PdfMemoryStream;
        }

        /// <summary>
        /// Executes the report print initializer obtained from GetReportPrintInitializer
        /// using the passed IPrintEngine.
        /// </summary>
        /// <param name="reportType">Report type</param>
        /// <param name="options">Report options which are necessary for various reports depending on specific report type</param>
        /// <param name="printEngine">Print engine such as PDF, print preview or actual printing</param>
        /// <returns>True if printing occurred, otherwise False for cases such as Cancelling.</returns>
        private bool Print(
            Report reportType,
            ReportOptionsBase options,
            IPrintEngine printEngine)
        {
            var initializer = this.GetReportPrintInitializer(reportType, options);
            // A null initializer yields null here, which becomes false, so an unsupported report
            // looks the same as a cancelled print.
            var result = (bool?)initializer?.Print(printEngine);
            return result ?? false;
        }

        /// <summary>
        /// Gets a ReportInitializer that can be operated upon by any
        /// IPrintManager instance.
        /// </summary>
        /// <param name="reportType">Report type</param>
        /// <param name="options">Report options which are required for various report types (data log, device guide & fitting)</param>
        /// <returns>Print Report Initializer</returns>
        private ReportInitializer GetReportPrintInitializer(
            Report reportType,
            ReportOptionsBase options)
        {
            // The cast gives null when the session's controller is another type; the initializers
            // receive that null as it is.
            var fittingController = AppController.Instance.SessionController.FittingController as ProFitFittingController;

            // The options type is checked before the report type, so typed options decide the
            // report even if reportType names a different one.
            if (options is DataLogReportOptions dataLogReportOptions)
            {
                return new DataLogReportInitializer(fittingController, dataLogReportOptions);
            }

            if (options is DeviceGuideReportOptions deviceGuideReportOptions)
            {
                return new DeviceGuideReportInitializer(fittingController, deviceGuideReportOptions);
            }

            if (options is FittingReportOptions fittingReportOptions)
            {
                return new FittingReportInitializer(fittingController, fittingReportOptions);
            }

            // Audiogram, HLS and Verification take no options; for them only reportType is used.
            if (reportType == Report.Audiogram)
            {
                return new AudiogramReportInitializer(fittingController);
            }

            if (reportType == Report.HLS)
            {
                return new HLSReportInitializer(fittingController);
            }

            if (reportType == Report.Verification)
            {
                return new VerificationReportInitializer(fittingController);
            }

            return null;
        }

        public MemoryStream PrintFittingReportToMemoryStream(bool autoIncludeSessionNotes)
        {
            var reportOptions = PrintViewModel.GetFittingOfficeReportOptions(AppController.Instance.SessionController.FittingController);
            // Session notes are included only when the option is enabled as well as requested.
            reportOptions.IncludeSessionNotesOption.IsChecked = autoIncludeSessionNotes && reportOptions.IncludeSessionNotesOption.IsEnabled;

            return this.PrintToMemoryStream(Report.Fitting, reportOptions);
        }
    }
}
