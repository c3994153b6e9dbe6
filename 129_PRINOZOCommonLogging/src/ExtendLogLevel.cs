/*
 * Orders severities by enum value, treating a smaller value as more severe.
 */
namespace PRINOZO.Common.Logging
{
	public static class ExtendLogLevel
	{
		public static bool IsEqualOrMoreSevereThan(this LogLevel a, LogLevel b)
		{
			return a <= b;
		}

		public static bool IsLessSevereThan(this LogLevel a, LogLevel b)
		{
			return a > b;
		}
	}
}
