/*
 * Accepts every logging call and drops it, without running any delayed message builder. Common
 * hands out a shared instance kept in _common through ThreadSafe.LazyInit.
 */
using System;

using PRINOZO.Common.Extensions.System;

namespace PRINOZO.Common.Logging
{
	public sealed class DiscardCategorizedLogger : ICategorizedLogger
	{
		private static DiscardCategorizedLogger _common;
		public static DiscardCategorizedLogger Common => ThreadSafe.LazyInit(ref _common);

		public Logger ParentLogger { get; }

		public void LogMessage(LogLevel level, string message, Exception exceptionToLog = null)
		{
		}

		public void LogMessage(LogLevel level, Func<string> delayedStringEvaluator)
		{
		}

		public string Category { get; }
	}
}
