/*
 * Collects a title and further lines into one buffer and logs them as a single message at a fixed
 * level when disposed. The message goes either through a plain logger with a category or through a
 * categorized logger.
 */
using System;
using System.Text;

namespace PRINOZO.Common.Logging
{
	public class LoggingBlock : IDisposable
	{
		private readonly ICategorizedLogger _categorizedLogger;
		private readonly Logger _logger;
		private readonly LogLevel _level;
		private readonly string _category;
		private readonly StringBuilder _messageBuilder = new StringBuilder();

		protected string Message => _messageBuilder.ToString();

		public LoggingBlock(Logger logger, LogLevel level, string category, string summaryTitle)
		{
			_logger = logger;
			_level = level;
			_category = category;
			_messageBuilder.AppendLine(summaryTitle);
		}

		public LoggingBlock(ICategorizedLogger categorizedLogger, LogLevel level, string summaryTitle)
		{
			_categorizedLogger = categorizedLogger;
			_level = level;
			_messageBuilder.AppendLine(summaryTitle);
		}

		public void AppendLine(string message)
		{
			_messageBuilder.AppendLine(message);
		}

		public void Dispose()
		{
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing)
		{
			// Only the first constructor sets a plain logger, so just one branch applies; if the
			// given logger was null, nothing is logged.
			if (_logger != null)
			{
				_logger.LogMessage(_category, _level, Message);
			}
			else if(_categorizedLogger != null)
			{
				_categorizedLogger.LogMessage(_level, Message);
			}
		}
	}
}
