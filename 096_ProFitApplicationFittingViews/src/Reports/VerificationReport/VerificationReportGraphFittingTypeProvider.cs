/*
 * Tells the fitting graph to draw in its verification report mode.
 */
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.FittingGraphs;

namespace ProFit.Application.FittingViews.Reports.VerificationReport
{
    /// <summary>
    ///     Provides graph data for the Verification Report.
    /// </summary>
    public class VerificationReportGraphFittingTypeProvider : ICurrentGraphTypeProvider
    {
        /// <summary>
        /// This is implemented explicitly, so callers reach it only through
        /// ICurrentGraphTypeProvider, and the answer never changes.
        /// </summary>
        FittingGraphType ICurrentGraphTypeProvider.GetCurrentlyDisplayedGraphType()
        {
            return FittingGraphType.VerificationReport;
        }
    }
}
