/*
 * Prints or previews a report type with its options; each method returns a bool to the caller.
 */
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.Reports;

namespace ProFit.Application.FittingViews.CustomPrintDialog
{
	public interface IPrintManager
	{
		bool Print(Report reportType, ReportOptionsBase options);
		bool PrintPreview(Report reportType, ReportOptionsBase options);
	}
}
