using System;
using System.Threading;
using Nito.AsyncEx;

namespace PRINOZO.FCP.Protocols.Piccolo
{
	/// <inheritdoc/>
	public class PacketTransportCommunicationCounter : IPacketTransportCommunicationCounter
	{
		private readonly object _expectedResponseLock = new object();
		private int _expectedResponseCount;

		/// <summary>
		/// Starts at zero, so waiting for writes returns at once until a write is added.
		/// </summary>
		private readonly AsyncCountdownEvent _writesInProgressEvent = new AsyncCountdownEvent(0);
		/// <summary>
		/// An auto-reset event: each Set releases one waiter, and one Set made with no waiter is
		/// kept for the next wait.
		/// </summary>
		private readonly AsyncAutoResetEvent _requestPendingEvent = new AsyncAutoResetEvent();
		private readonly Action _disposeCallback;
		private readonly Action _beforeRequestsInProgressCheckCallback;
		private readonly Action _afterRequestsInProgressCheckCallback;
		private readonly Action _completedRequestsInProgressInDisposeCallback;
		private readonly TimeSpan? _disposeResponseMaxWaitDuration;

		/// <summary>
		/// Initializes a new instance of the <see cref="PacketTransportCommunicationCounter"/> class.
		/// </summary>
		/// <param name="disposeCallback">An action to be invoked when an instance of this class is disposed.</param>
		/// <param name="beforeRequestsInProgressCheckCallback">An action to be invoked in the Dispose method, right before checking if any requests are in progress.</param>
		/// <param name="afterRequestsInProgressCheckCallback">An action to be invoked in the Dispose method, right after checking if any requests are in progress.</param>
		/// <param name="completedRequestsInProgressCheckCallback">An action to be invoked in the Dispose method, if the number of pending requests reaches 0.</param>
		/// <param name="disposeResponseMaxWaitDuration">The maximum duration to wait for a response when disposing.  If unspecified, 
		///  this value is 3 seconds additional relative to the duration to wait which was originally specified before the Dispose method was called.</param>
		public PacketTransportCommunicationCounter(
			Action disposeCallback = null,
			Action beforeRequestsInProgressCheckCallback = null,
			Action afterRequestsInProgressCheckCallback = null,
			Action completedRequestsInProgressCheckCallback = null,
			TimeSpan? disposeResponseMaxWaitDuration = null)
		{
			this._disposeCallback = disposeCallback;
			this._beforeRequestsInProgressCheckCallback = beforeRequestsInProgressCheckCallback;
			this._afterRequestsInProgressCheckCallback = afterRequestsInProgressCheckCallback;
			this._completedRequestsInProgressInDisposeCallback = completedRequestsInProgressCheckCallback;
			this._disposeResponseMaxWaitDuration = disposeResponseMaxWaitDuration;
		}

		/// <inheritdoc/>
		public bool IsRequestInProgress
		{
			get
			{
				lock (this._expectedResponseLock)
				{
					return this._expectedResponseCount > 0;
				}
			}
		}

		/// <inheritdoc/>
		public void AddPendingWriteAndRequestInProgress()
		{
			// The write count rises before the request count, and the two are decremented by
			// separate calls, so the counts can differ for a time.
			this._writesInProgressEvent.AddCount();

			lock (this._expectedResponseLock)
			{
				this._expectedResponseCount++;
			}
		}

		/// <inheritdoc/>
		public void RequestWasCompleted()
		{
			lock (this._expectedResponseLock)
			{
				// Nothing stops the count from dropping below zero if completions outnumber adds.
				this._expectedResponseCount--;
			}

			// Signals outside the lock, and on every completion, so a waiter can wake while other
			// requests are still pending.
			this._requestPendingEvent.Set();
		}

		/// <inheritdoc/>
		public void DecrementWriteInProgressCount()
		{
			this._writesInProgressEvent.Signal();
		}

		/// <inheritdoc/>
		public void WaitForPendingWritesToComplete()
		{
			// Blocks without a timeout until every added write has been signalled.
			this._writesInProgressEvent.Wait();
		}

		/// <inheritdoc/>
		public bool TryWaitForRequestToComplete(TimeSpan timeout)
		{
			try
			{
				using(var cancellationTokenSource = new CancellationTokenSource(timeout))
				{
					// A true result means some completion occurred, not that none are still in
					// progress; a timeout returns false instead of throwing.
					this._requestPendingEvent.Wait(cancellationTokenSource.Token);
					return true;
				}
			}
			catch(OperationCanceledException)
			{
				return false;
			}
		}

		/// <inheritdoc/>
		public void InvokeDisposeStartingCallback()
		{
			this._disposeCallback?.Invoke();
		}

		/// <inheritdoc/>
		public void InvokeRequestsInProgressCheckedInDisposeCallback()
		{
			this._afterRequestsInProgressCheckCallback?.Invoke();
		}

		/// <inheritdoc/>
		public void InvokeRequestsInProgressCheckPendingInDisposeCallback()
		{
			this._beforeRequestsInProgressCheckCallback?.Invoke();
		}

		/// <inheritdoc/>
		public void CompletedRequestsInProgressCheckInDisposeCallback()
		{
			this._completedRequestsInProgressInDisposeCallback?.Invoke();
		}

		/// <inheritdoc/>
		public TimeSpan GetResponseTimeoutDurationToUseInDispose(TimeSpan originalDuration)
		{
			// When a dispose wait is configured it replaces the original duration entirely;
			// otherwise 3 seconds is added, so 5 s becomes 8 s.
			if (this._disposeResponseMaxWaitDuration.HasValue)
			{
				return this._disposeResponseMaxWaitDuration.Value;
			}

			return originalDuration + TimeSpan.FromSeconds(3);
		}
	}
}
