/*
 * Wraps one flag, fixed at construction, that tells consumers whether the current scope is a
 * report scope.
 */
namespace ProFit.Application.FittingViews
{
    public class ReportScopeProvider
    {
        public ReportScopeProvider(bool isReportScope)
        {
            IsReportScope = isReportScope;
        }

        public bool IsReportScope { get; }
    }
}
