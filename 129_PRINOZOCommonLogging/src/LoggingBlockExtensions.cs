/*
 * Shortcuts that build a LoggingBlock from either kind of logger; the block logs its collected
 * text when disposed, which suits a using statement.
 */
namespace PRINOZO.Common.Logging
{
	public static class LoggingBlockExtensions
	{
		public static LoggingBlock CreateBlock(this ICategorizedLogger logger, LogLevel level, string summaryTitle)
		{
			return new LoggingBlock(logger, level, summaryTitle);
		}

		public static LoggingBlock CreateBlock(this Logger logger, LogLevel level, string category, string summaryTitle)
		{
			return new LoggingBlock(logger, level, category, summaryTitle);
		}
	}
}
