/*
 * Holds the print option for including gain adaptation data in the Data Logging report, stored
 * through SetProperty, and hands it to the base class as that report's option list.
 */
using System.Collections.Generic;

namespace ProFit.Application.FittingViews.Reports
{
    /// <summary>
    /// Report options for Data Logging report.
    /// </summary>
    public class DataLogReportOptions : ReportOptionsBase
    {
        #region Public Properties

        public CustomPrintDialog.ReportOption IncludeGainAdaptationData
        {
            get { return _includeGainAdaptationData; }
            set { SetProperty(ref _includeGainAdaptationData, value); }
        }

        #endregion Public Properties

        #region Private variables

        private CustomPrintDialog.ReportOption _includeGainAdaptationData;

        #endregion Private variables

        #region Protected Override Functions

        /// <summary>
        /// Builds a new one-element array on each call, so a new option needs both a property and
        /// an entry here before the base class sees it.
        /// </summary>
        protected override IReadOnlyList<CustomPrintDialog.ReportOption> GetReportOptions()
        {
            return new CustomPrintDialog.ReportOption[]
            {
                IncludeGainAdaptationData
            };
        }

        #endregion Protected Override Functions
    }
}
