/*
 * Runs one dispatcher per log source, which drains the source's queue and hands each entry to
 * every registered consumer. A static table keyed by source shares dispatchers: a second Start for
 * the same source adds its consumers to the existing dispatcher and raises a reference count. Only
 * the disposal that brings the count to zero unregisters the dispatcher and stops its thread.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using PRINOZO.Common.ComponentFramework.ThreadSynchronization;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.Common.Logging
{
	public class LogDispatcher : IDisposable
	{
		private static readonly Dictionary<ILogSource, LogDispatcher> LogDispatchers = new Dictionary<ILogSource, LogDispatcher>();
		private static readonly object DispatcherLock = new object();
		private readonly List<ILogConsumer> _logConsumers = new List<ILogConsumer>();
		private readonly IRequestProcessingThread _processingThread;
		private readonly ILogSource _logSource;
		private bool _disposed;
		private readonly Action<Exception> _exceptionHandler;
		/// <summary>
		/// Starts at 1 for the Start call that creates the dispatcher; each further Start on the
		/// same source adds one, and each Dispose removes one.
		/// </summary>
		private int _referenceCount = 1;

		private LogDispatcher(ILogSource logSource, IQueueProcessingThread<LogEntry> queueProcessorOverride, Action<Exception> exceptionHandler, params ILogConsumer[] logConsumers)
		{
			_logSource = logSource;
			if (logConsumers != null && logConsumers.Any())
			{
				_logConsumers.AddRange(logConsumers);
			}

			if (exceptionHandler != null)
			{
				_exceptionHandler = exceptionHandler;
			}

			// Without an override, a dedicated thread is created and kept in _processingThread so
			// that Dispose can stop it; an overriding processor is not disposed here.
			var queueProcessor = queueProcessorOverride ?? new SingleThreadedQueueProcessor<LogEntry>(_processingThread = new RequestProcessingThread("Logging Thread", TimeSpan.FromSeconds(2), logSource.NewItemAutoResetEvent));

			queueProcessor.Start(logSource, ProcessItems, HandleException);
		}

		public static LogDispatcher Start(Action<Exception> exceptionHandler, params ILogConsumer[] logConsumers)
		{
			return Start(Logger.Common(), exceptionHandler, logConsumers);
		}

		public static LogDispatcher Start(ILogSource logSource, Action<Exception> exceptionHandler, params ILogConsumer[] logConsumers)
		{
			return Start(logSource, null, exceptionHandler, logConsumers);
		}

		public static LogDispatcher Start(ILogSource logSource, IQueueProcessingThread<LogEntry> queueProcessorOverride, Action<Exception> exceptionHandler, params ILogConsumer[] logConsumers)
		{
			lock (DispatcherLock)
			{
				if (LogDispatchers.ContainsKey(logSource))
				{
					// The exception handler and queue processor passed in this call are ignored;
					// the existing dispatcher keeps the ones from its first Start.
					var dispatcher = LogDispatchers[logSource];
					dispatcher._referenceCount++;
					foreach (var consumer in logConsumers)
					{
						dispatcher.AddSubscriber(consumer);
					}
				}
				else
				{
					LogDispatchers.Add(logSource, new LogDispatcher(logSource, queueProcessorOverride, exceptionHandler, logConsumers));
				}
			}

			return LogDispatchers[logSource];
		}

		public void AddSubscriber(ILogConsumer logConsumer)
		{
			ThrowIfDisposed();
			lock (_logConsumers)
			{
				_logConsumers.Add(logConsumer);
			}
		}

		public bool RemoveSubscriber(ILogConsumer logConsumer)
		{
			ThrowIfDisposed();
			lock (_logConsumers)
			{
				return _logConsumers.Remove(logConsumer);
			}
		}

		private void ProcessItems(IDequeueOnlySignalingQueue<LogEntry> itemsToBeProcessed)
		{
			// The consumer lock is held for the whole drain, so AddSubscriber and RemoveSubscriber
			// wait until the queue is empty.
			lock (_logConsumers)
			{
				// With no consumers nothing is dequeued, so entries stay in the source's queue
				// until a consumer is added and a later pass runs.
				if (_logConsumers.Count > 0)
				{
					while (true)
					{
						if (!itemsToBeProcessed.TryDequeue(out LogEntry logEntry))
						{
							break;
						}

						// Consumers receive each entry in parallel, but the next entry is dequeued
						// only after all of them return, which keeps entry order for each
						// consumer. A consumer exception surfaces as an AggregateException from
						// ForEach.
						Parallel.ForEach(_logConsumers, logConsumer =>
						{
							logConsumer.ProcessLogEntry(logEntry);
						});
					}
				}
			}
		}

		private void HandleException(Exception exception)
		{
			_exceptionHandler?.Invoke(exception);
		}

		private void ThrowIfDisposed()
		{
			if (_disposed)
			{
				throw new ObjectDisposedException(nameof(LogDispatcher));
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (_disposed)
			{
				return;
			}

			if (disposing)
			{
				lock (DispatcherLock)
				{
					_referenceCount--;
					// Other holders remain, so the dispatcher stays registered and usable;
					// _disposed is set only by the last release.
					if (_referenceCount > 0)
					{
						return;
					}

					LogDispatchers.Remove(_logSource);
				}

				if (_processingThread != null)
				{
					_processingThread.Dispose();
				}
			}

			_disposed = true;
		}
	}
}
