/*
 * Gathers the six print options for the Fitting report (numeric values, graphs, streaming, session
 * notes, AutoRem and AutoFit), each held in a field set through SetProperty, and returns them as
 * the list the base class consumes.
 */
using System.Collections.Generic;

namespace ProFit.Application.FittingViews.Reports
{
    /// <summary>
    /// Report options for the Fitting report.
    /// </summary>
    public class FittingReportOptions : ReportOptionsBase
    {
        #region Public Properties

        /// <summary>
        /// Options stay null until assigned; GetReportOptions passes on whatever is stored, null
        /// included.
        /// </summary>
        public CustomPrintDialog.ReportOption IncludeNumericOption
        {
            get => _includeNumericOption;
            set => SetProperty(ref _includeNumericOption, value);
        }
        
        public CustomPrintDialog.ReportOption IncludeGraphsOption
        {
            get => _includeGraphsOption;
            set => SetProperty(ref _includeGraphsOption, value);
        }
        
        public CustomPrintDialog.ReportOption IncludeStreamingOption
        {
            get => _includeStreamingOption;
            set => SetProperty(ref _includeStreamingOption, value);
        }

        public CustomPrintDialog.ReportOption IncludeSessionNotesOption
        {
            get => _includeSessionNotesOption;
            set => SetProperty(ref _includeSessionNotesOption, value);
        }

        public CustomPrintDialog.ReportOption IncludeAutoRemOption
        {
            get => _includeAutoRemOption;
            set => SetProperty(ref _includeAutoRemOption, value);
        }

        public CustomPrintDialog.ReportOption IncludeAutoFitOption
        {
            get => _includeAutoFitOption;
            set => SetProperty(ref _includeAutoFitOption, value);
        }

        #endregion Public Properties

        #region Private variables

        private CustomPrintDialog.ReportOption _includeNumericOption;
        private CustomPrintDialog.ReportOption _includeGraphsOption;
        private CustomPrintDialog.ReportOption _includeStreamingOption;
        private CustomPrintDialog.ReportOption _includeSessionNotesOption;
        private CustomPrintDialog.ReportOption _includeAutoRemOption;
        private CustomPrintDialog.ReportOption _includeAutoFitOption;

        #endregion Private variables

        #region Protected Override Functions

        /// <summary>
        /// Reads the backing fields directly, which matches the properties since the getters only
        /// return them. The order differs from the declaration order: session notes first, then
        /// numeric, graphs, streaming, AutoRem and AutoFit. A new List is built on each call.
        /// </summary>
        protected override IReadOnlyList<CustomPrintDialog.ReportOption> GetReportOptions()
        {
            return new List<CustomPrintDialog.ReportOption>
            {
                _includeSessionNotesOption,
                _includeNumericOption,
                _includeGraphsOption,
                _includeStreamingOption,
                _includeAutoRemOption,
                _includeAutoFitOption
            };
        }

        #endregion Protected Override Functions
    }
}
