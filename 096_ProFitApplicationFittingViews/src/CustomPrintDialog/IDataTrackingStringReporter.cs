/*
 * Supplies a data tracking string used by the print dialog.
 */
namespace ProFit.Application.FittingViews.CustomPrintDialog
{
	public interface IDataTrackingStringReporter
	{
		string DataTrackingString { get; }
	}
}
