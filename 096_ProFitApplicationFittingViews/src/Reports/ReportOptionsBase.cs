/*
 * Supplies a report's options to views, building the list lazily from an overridable source and
 * caching it after the first read.
 */
using ProFit.Application.FittingViews.CustomPrintDialog;
using Zenrovio.Shared.Framework.MVVM;
using System.Collections.Generic;
using System.Linq;

namespace ProFit.Application.FittingViews.Reports
{
    public class ReportOptionsBase : PropertyChangedViewModel
    {
        private IReadOnlyList<ReportOption> _options;

        public IReadOnlyList<ReportOption> Options
        {
            // Runs on the first read only. Null entries are filtered out, and a null list from the
            // override makes Where throw.
            get { return _options ?? (_options = GetReportOptions().Where(f => f != null).ToList()); }
        }

        protected virtual IReadOnlyList<ReportOption> GetReportOptions() { return new List<ReportOption>(); }
    }
}
