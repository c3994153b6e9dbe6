/*
 * Formats measurements as text, either a double for a given side or a measurement object of
 * reference type T.
 */
namespace ProFit.Application.FittingViews.DataLogging
{
	public interface IMeasurementFormatter
	{
		string FormatMeasurement(PRINOZO.Common.ComponentFramework.Data.Side side, double measurement);
	}
	
	public interface IMeasurementFormatter<T> where T :class
	{
		string FormatMeasurement(T measurement);
	}
}
