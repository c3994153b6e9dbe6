/*
 * Filters messages by a per-category severity threshold and queues those that pass as LogEntry
 * items, which a reader drains through TryDequeue; NewItemAutoResetEvent exposes the queue's
 * new-item signal. A category is added to the threshold table the first time it logs and takes the
 * current default level. Changing the default rewrites every known category. Each level change is
 * itself queued as an Info entry in category "Logging", bypassing the filter.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;

using PRINOZO.Common.ComponentFramework.ThreadSynchronization;

using static System.Environment;
using static System.FormattableString;

namespace PRINOZO.Common.Logging
{
	public class DefaultLogger : Logger, ILogSource, IDequeueOnlySignalingQueue<LogEntry>, IDisposable
	{
		private readonly ConcurrentDictionary<string, LogLevel> _categoryLogLevels = new ConcurrentDictionary<string, LogLevel>();
		private readonly ISignalingQueue<LogEntry> _logQueue = new SignalingQueue<LogEntry>();
		public AutoResetEvent NewItemAutoResetEvent => _logQueue.NewItemAutoResetEvent;
		private LogLevel _initialCategoryLogLevel;

		public DefaultLogger(LogLevel initialCategoryLogLevel = LogLevel.None)
		{
			_initialCategoryLogLevel = initialCategoryLogLevel;
			LogChangeToLogLevel(initialCategoryLogLevel);
		}

		public override void SetLogLevel(string category, LogLevel severity)
		{
			LogChangeToLogLevel(severity, category);
			// Overrides only this category; a later SetLogLevel without a category replaces it
			// again.
			_categoryLogLevels.AddOrUpdate(category, severity, (s, l) => severity);
		}

		public override void SetLogLevel(LogLevel severity)
		{
			LogChangeToLogLevel(severity);

			var success = false;
			_initialCategoryLogLevel = severity;
			// Any exception during a pass is swallowed, and the whole pass is repeated until one
			// completes.
			while (!success)
			{
				try
				{
					// The keys are copied to a list so the loop walks a snapshot; categories first
					// seen later take the new default through GetOrAdd.
					foreach (var key in _categoryLogLevels.Keys.ToList())
					{
						_categoryLogLevels.AddOrUpdate(key, severity, (s, l) => severity);
					}

					success = true;
				}
				catch
				{
					// ignored
				}
			}
		}

		public override LogLevel GetLogLevel(string category)
		{
			// Unlike the filter, this read does not add the category to the table.
			return !_categoryLogLevels.TryGetValue(category, out LogLevel level) ? _initialCategoryLogLevel : level;
		}

		public override LogLevel GetLogLevel()
		{
			return _initialCategoryLogLevel;
		}

		public override void LogMessage(string category, LogLevel severity, string message, Exception exceptionToLog = null)
		{
			if (SeverityIsSufficient(category, severity))
			{
				LogMessagePrivate(category, severity, message, exceptionToLog);
			}
		}

		public override void LogMessage(string category, LogLevel severity, Func<string> delayedStringEvaluator)
		{
			if (SeverityIsSufficient(category, severity))
			{
				// The evaluator runs only when the message passes the filter, so building the text
				// costs nothing for suppressed messages.
				LogMessagePrivate(category, severity, delayedStringEvaluator());
			}
		}

		public bool TryDequeue(out LogEntry result)
		{
			return _logQueue.TryDequeue(out result);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				_logQueue.Dispose();
			}
		}

		private void LogMessagePrivate(string category, LogLevel severity, string message, Exception exceptionToLog = null)
		{
			if (exceptionToLog != null)
			{
				// The exception's ToString, including its stack trace, goes on a new line after
				// the message.
				message = Invariant($"{message}{NewLine}{exceptionToLog}");
			}

			_logQueue.Enqueue(new LogEntry(category, severity, message));
		}

		private void LogChangeToLogLevel(LogLevel newLogLevel, string category = null)
		{
			if (category == null)
			{
				LogMessagePrivate("Logging", LogLevel.Info, Invariant($"Setting log level to {newLogLevel}"));
			}
			else
			{
				LogMessagePrivate("Logging", LogLevel.Info, Invariant($"Setting log level to {newLogLevel} for category {category}"));
			}
		}

		private bool SeverityIsSufficient(string category, LogLevel severity)
		{
			if (severity == LogLevel.None)
			{
				throw new InvalidOperationException("Log messages may not have level \"None\".");
			}

			// A message passes when its level value is not greater than the threshold value,
			// because smaller values count as more severe.
			var thresholdSeverity = _categoryLogLevels.GetOrAdd(category, _initialCategoryLogLevel);

			return !severity.IsLessSevereThan(thresholdSeverity);
		}
	}
}
