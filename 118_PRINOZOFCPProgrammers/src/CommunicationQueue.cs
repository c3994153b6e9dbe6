/*
 * Serializes work onto one dedicated communication thread. RunTaskAsync wraps each delegate in an
 * unstarted task, puts it on a signaling queue and returns that task. The processing thread,
 * launched by Start, drains the queue in ProcessItems and runs each task synchronously in order.
 * Calls made from the communication thread itself run inline instead of being queued. Start must
 * be called once before any RunTaskAsync, and Dispose tears down the thread and queue only when
 * this instance created them.
 */
namespace PRINOZO.FCP.Programmers
{
    using System;
    using System.Diagnostics.Contracts;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Threading.Tasks;

    using PRINOZO.Common.ComponentFramework.ThreadSynchronization;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Logging;

    public class CommunicationQueue : ICommunicationQueue, IDisposableTaskQueue
    {
        private const string TaskDisposalJustification = "Disposal of the Task instance is unnecessary. Because IAsyncResult.AsyncWaitHandle is never accessed, the Task's internal WaitHandle will never be allocated.";
        /// <summary>
        /// RunContinuationsAsynchronously stops awaiting callers' continuations from running inline
        /// on the communication thread when a queued task completes.
        /// </summary>
        private const TaskCreationOptions QueuedTaskCreationOptions = TaskCreationOptions.RunContinuationsAsynchronously;

        private readonly ICategorizedLogger _logger;
        private readonly ISignalingQueue<Task> _signalingQueue;
        /// <summary>
        /// True only for the first constructor; it decides whether Dispose owns and disposes the
        /// thread and queue.
        /// </summary>
        private readonly bool _disposableObjectsCreatedInternally;
        private readonly IRequestProcessingThread _processingThread;

        private bool _disposed;

        public CommunicationQueue(string programmerName, ICategorizedLogger logger, TimeSpan? disposalTimeout = null)
        {
            _logger = logger.ThrowIfNull(nameof(logger));
            // Defaults to six seconds and is handed to the processing thread for its disposal.
            disposalTimeout = disposalTimeout ?? TimeSpan.FromSeconds(6);
            var communicationThreadName = programmerName.ThrowIfNullOrWhiteSpace(nameof(programmerName)) + " Communication Thread";

            _signalingQueue = new SignalingQueue<Task>();
            // The thread gets the queue's new-item event here; the drain delegate is supplied
            // later by Start.
            _processingThread = new RequestProcessingThread(communicationThreadName, (TimeSpan)disposalTimeout, _signalingQueue.NewItemAutoResetEvent);
            _disposableObjectsCreatedInternally = true;
        }

        /// <summary>
        /// The injected collaborators stay owned by the caller and are not disposed by this
        /// instance.
        /// </summary>
        public CommunicationQueue(ISignalingQueue<Task> signalingQueue, IRequestProcessingThread processingThread, ICategorizedLogger logger)
        {
            _logger = logger.ThrowIfNull(nameof(logger));
            _signalingQueue = signalingQueue.ThrowIfNull(nameof(signalingQueue));
            _processingThread = processingThread.ThrowIfNull(nameof(processingThread));
            _disposableObjectsCreatedInternally = false;
        }

        public ICommunicationQueue Start()
        {
            if (IsStarted)
            {
                throw new InvalidOperationException($"The {_processingThread.Name} communication queue has already been started.");
            }

            // Set before the thread is started, so a second call throws rather than starting
            // another drain loop.
            IsStarted = true;
            _processingThread.Start(() => ProcessItems(_signalingQueue), HandleException);
            // Returns this so that construction and Start can be chained.
            return this;
        }

        public bool IsStarted { get; private set; }

        public Task RunTaskAsync(Action action)
        {
            ThrowIfDisposedOrNotStarted();
            // On the communication thread the action runs inline. Queuing it would put it behind
            // the item now running, so a caller that waited on the returned task would block the
            // only thread able to run it.
            if (_processingThread.IsCurrentThread)
            {
                try
                {
                    action();
                    return Task.CompletedTask;
                }
                catch (Exception exc)
                {
                    // Exceptions become a faulted task, which matches how a queued task reports
                    // them.
                    return Task.FromException(exc);
                }
            }

            // Current thread is not the communication thread, enqueue the action to be run on the communication thread.
            return CreateTaskAndEnqueue(action);
        }

        public Task RunTaskAsync(Func<Task> func)
        {
            ThrowIfDisposedOrNotStarted();
            if (_processingThread.IsCurrentThread)
            {
                try
                {
                    // The inner task is waited on, so asynchronous work holds the communication
                    // thread until it finishes, and items never overlap.
                    func().AwaitSynchronously();
                    return Task.CompletedTask;
                }
                catch (Exception exc)
                {
                    return Task.FromException(exc);
                }
            }

            // Current thread is not the communication thread, enqueue the function to be run on the communication thread.
            return CreateTaskAndEnqueue(() => func().AwaitSynchronously());
        }

        public Task<T> RunTaskAsync<T>(Func<T> func)
        {
            ThrowIfDisposedOrNotStarted();
            if (_processingThread.IsCurrentThread)
            {
                try
                {
                    return Task.FromResult(func());
                }
                catch (Exception exc)
                {
                    return Task.FromException<T>(exc);
                }
            }

            // Current thread is not the communication thread, enqueue the function to be run on the communication thread.
            return CreateTaskAndEnqueue(func);
        }

        public Task<T> RunTaskAsync<T>(Func<Task<T>> func)
        {
            ThrowIfDisposedOrNotStarted();
            if (_processingThread.IsCurrentThread)
            {
                try
                {
                    return Task.FromResult(func().AwaitSynchronously());
                }
                catch (Exception exc)
                {
                    return Task.FromException<T>(exc);
                }
            }

            // Current thread is not the communication thread, enqueue the function to be run on the communication thread.
            return CreateTaskAndEnqueue(() => func().AwaitSynchronously());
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

            // Marked before disposing so that repeated calls return at once. IsStarted stays true,
            // so later calls get ObjectDisposedException.
            _disposed = true;

            if (disposing && _disposableObjectsCreatedInternally)
            {
                _processingThread.Dispose();
                _signalingQueue.Dispose();
            }
        }

        /// <summary>
        /// Error callback for the processing thread. RunSynchronously stores exceptions from queued
        /// delegates in their tasks, so those reach callers through the tasks and not through this
        /// method.
        /// </summary>
        private void HandleException(Exception exception)
        {
            _logger.Error("Unrecoverable error on the communication thread.", exception);
        }

        /// <summary>
        /// The start check comes first, so a queue disposed without ever being started reports
        /// InvalidOperationException.
        /// </summary>
        private void ThrowIfDisposedOrNotStarted()
        {
            if (!IsStarted)
            {
                throw new InvalidOperationException($"The {_processingThread.Name} communication queue must be started before it is used.");
            }

            if (_disposed)
            {
                throw new ObjectDisposedException(nameof(CommunicationQueue));
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private Task<T> CreateTaskAndEnqueue<T>(Func<T> func)
        {
            // Created unstarted, so only the communication thread starts it, through
            // RunSynchronously.
            var tsk = new Task<T>(func, QueuedTaskCreationOptions);
            _signalingQueue.Enqueue(tsk);
            return tsk;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private Task CreateTaskAndEnqueue(Action action)
        {
            var tsk = new Task(action, QueuedTaskCreationOptions);
            _signalingQueue.Enqueue(tsk);
            return tsk;
        }

        [Pure]
        private static void ProcessItems(IDequeueOnlySignalingQueue<Task> itemsToBeProcessed)
        {
            // Runs queued tasks one at a time in dequeue order until the queue reports empty.
            while (itemsToBeProcessed.TryDequeue(out var tsk))
            {
                tsk.RunSynchronously();
            }
        }
    }
}
