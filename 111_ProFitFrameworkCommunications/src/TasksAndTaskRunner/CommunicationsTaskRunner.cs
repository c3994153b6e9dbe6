/*
 * Runs single-use communication tasks against a shared task data provider, checking shutdown,
 * programmer readiness and cancellation before each run. A task must still have status None when
 * it is handed in. The run is refused with false if the runner is shutting down, if cancellation
 * is already requested, or if the programmer is not ready and the task is not the one that opens
 * the programmer connection. Otherwise the task runs inline or on the thread pool, and its final
 * status decides the result. Aborted or disconnected failures become false; other failures are
 * rethrown wrapped. A static helper records Piccolo completion timeouts found in exceptions.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo;
using Zenrovio.Shared.Controls.WPF;
using System;
using System.Threading;
using System.Threading.Tasks;
using ProFit.DataTracking;
using ProFit.Framework.Components;


namespace ProFit.Framework.Communications.TasksAndTaskRunner
{
    public class CommunicationsTaskRunner : ICommunicationsTaskRunner
    {
        private readonly ICommunicationsTaskDataProvider _taskDataProvider;
        private readonly Func<ProgrammerConnectionStatus> _getProgrammerStatus;
        private readonly CancellationToken _shutdownCancellationToken;
        /// <summary>
        /// Set by Shutdown, either called directly or through the shutdown token's registration.
        /// Once set, every later run is refused, and nothing here resets it.
        /// </summary>
        private bool _isShuttingDown;

        private readonly IBasicLog _log = BasicLogManager.GetLogger(typeof(ICommunicationsTaskRunner));

        public CommunicationsTaskRunner(ICommunicationsTaskDataProvider taskDataProvider, CancellationToken shutdownCancellationToken, Func<ProgrammerConnectionStatus> getProgrammerStatus)
        {
            _shutdownCancellationToken = shutdownCancellationToken;
            // If the token is already cancelled, Register runs Shutdown at once, so a runner built
            // with a cancelled token refuses tasks from the start.
            _shutdownCancellationToken.Register(Shutdown);

            _taskDataProvider = taskDataProvider.ThrowIfNull(nameof(taskDataProvider));
            _getProgrammerStatus = getProgrammerStatus.ThrowIfNull(nameof(getProgrammerStatus));
        }

        public void Shutdown()
        {
            _isShuttingDown = true;
        }

        /// <summary> Executes a task. The return value from the task is discarded.
        /// Callers can inspect the the task object directly after this method if a return value is needed. </summary>
        /// <returns> True if the task succesfully completed. </returns>
        public async Task<bool> ExecuteTaskAsync(ICommunicationsTask task, CancellationToken cancellationToken = default)
        {
            // The linked token is cancelled when either the shutdown token or the caller's token
            // is. It replaces the caller's token for the rest of the method and is disposed when
            // the using block ends.
            using (var linkedCancellation = CancellationTokenSource.CreateLinkedTokenSource(_shutdownCancellationToken, cancellationToken))
            {
                cancellationToken = linkedCancellation.Token;
                // Status belongs to the task object, so a task cannot be run twice; an already-run
                // task throws instead of returning false.
                if (task.Status != CommunicationsTaskStatus.None)
                {
                    throw new InvalidOperationException("Reusing an previously executed task.");
                }

                // The programmer-open task skips the readiness check so the connection can still
                // be opened while the programmer is not ready. The log line calls the status
                // delegate a second time.
                if (_isShuttingDown || (!IsProgrammerConnectedAndReady && !IsProgrammerRecoveryTask(task)))
                {
                    _log.Info($"ExecuteTaskAsync was not started, IsShuttingDown={_isShuttingDown}, IsProgrammerConnectedAndReady={IsProgrammerConnectedAndReady}.");
                    return false;
                }
                if (cancellationToken.IsCancellationRequested)
                {
                    _log.Info("ExecuteTaskAsync was not started due to cancellation.");
                    return false;
                }
                try
                {
                    // Task.Run moves the work onto the thread pool. Its token only stops the work
                    // from starting if it is already cancelled, and the same token is also passed
                    // into the task.
                    if (task.StartWorkInNewTask)
                    {
                        await Task.Run(async () =>
                        {
                            await task.ExecuteTaskAsync(_taskDataProvider, cancellationToken).ConfigureAwait(false);
                        }, cancellationToken).ConfigureAwait(false);
                    }
                    else
                    {
                        await task.ExecuteTaskAsync(_taskDataProvider, cancellationToken).ConfigureAwait(false);
                    }
                    // A task that finishes without throwing but ends in any status other than
                    // SuccessfullyCompleted still yields false.
                    return task.Status == CommunicationsTaskStatus.SuccessfullyCompleted;
                }
                catch (Exception ex)
                {
                    // Checks both the task's recorded exception and the caught one, so a Piccolo
                    // timeout found in either is tracked.
                    CheckForEndlessKeepaliveResponsesAndLogIfFound(task.Side, task.Exception, ex);
                    if (task.Status == CommunicationsTaskStatus.Aborted || task.Status == CommunicationsTaskStatus.CompletedWithDisconnectedException)
                    {
                        return false;
                    }
                    // The new exception wraps the task's recorded exception, not the caught one,
                    // and copies its message.
                    throw new Exception(task.Exception.Message, task.Exception);
                }
            }
        }

        /// <summary> SYNCHRONOUS version of ExecuteTaskAsync. The return value from the task is discarded.
        /// Callers can inspect the the task object directly after this method if a return value is needed. </summary>
        /// <returns> True if the task succesfully completed. </returns>
        public bool ExecuteTask(ICommunicationsTask task, CancellationToken cancellationToken = default)
        {
            // Passes the async overload to AsyncHelper.RunSync and returns its result to the
            // caller synchronously.
            return AsyncHelper.RunSync(() => ExecuteTaskAsync(task, cancellationToken));
        }

        /// <summary> SYNCHRONOUS version of ExecuteTaskAsync. The generic return values from the task is discarded.
        /// Callers can inspect the the task object directly after this method if a return value is needed. </summary>
        /// <returns> True if the task succesfully completed. </returns>
        public bool ExecuteTask<T>(ICommunicationsTask<T> task, CancellationToken cancellationToken = default)
        {
            return AsyncHelper.RunSync(() => ExecuteTaskAsync<T>(task, cancellationToken));
        }

        /// <summary> Executes a task. The return value from the task is discarded.
        /// Callers can inspect the the task object directly after this method if a return value is needed. </summary>
        /// <returns> True if the task succesfully completed. </returns>
        public async Task<bool> ExecuteTaskAsync<T>(ICommunicationsTask<T> task, CancellationToken cancellationToken)
        {
            // Follows the same checks and outcome rules as the non-generic overload. The task's
            // typed result is awaited but dropped, so callers read it from the task object.
            using (var linkedCancellation = CancellationTokenSource.CreateLinkedTokenSource(_shutdownCancellationToken, cancellationToken))
            {
                cancellationToken = linkedCancellation.Token;
                if (task.Status != CommunicationsTaskStatus.None)
                {
                    throw new InvalidOperationException("Reusing an previously executed task.");
                }

                if (_isShuttingDown || (!IsProgrammerConnectedAndReady && !IsProgrammerRecoveryTask(task)))
                {
                    _log.Info($"ExecuteTaskAsync was not started, IsShuttingDown={_isShuttingDown}, IsProgrammerConnectedAndReady={IsProgrammerConnectedAndReady}.");
                    return false;
                }
                if (cancellationToken.IsCancellationRequested)
                {
                    _log.Info("ExecuteTaskAsync was not started due to cancellation.");
                    return false;
                }
                try
                {
                    if (task.StartWorkInNewTask)
                    {
                        await Task.Run(async () =>
                        {
                            return await task.ExecuteTaskAsync(_taskDataProvider, cancellationToken).ConfigureAwait(false);
                        }, cancellationToken).ConfigureAwait(false);
                    }
                    else
                    {
                        await task.ExecuteTaskAsync(_taskDataProvider, cancellationToken).ConfigureAwait(false);
                    }
                    return task.Status == CommunicationsTaskStatus.SuccessfullyCompleted;
                }
                catch (Exception ex)
                {
                    CheckForEndlessKeepaliveResponsesAndLogIfFound(task.Side, task.Exception, ex);
                    if (task.Status == CommunicationsTaskStatus.Aborted || task.Status == CommunicationsTaskStatus.CompletedWithDisconnectedException)
                    {
                        return false;
                    }
                    throw new Exception(task.Exception.Message, task.Exception);
                }
            }
        }

        /// <summary>
        /// Looks at each exception, then its chain of inner exceptions, for a
        /// PiccoloRequestCompletionTimeoutException. It tracks one event for the side at the first
        /// match and then stops; a null or empty array does nothing. Example: given a task
        /// exception with no match and a caught AggregateException whose inner exception is the
        /// timeout, the first entry fails, the second entry's chain finds the timeout one level
        /// down, and one event is tracked.
        /// </summary>
        public static void CheckForEndlessKeepaliveResponsesAndLogIfFound(Side side, params Exception[] exceptions)
        {
            if (exceptions == null || exceptions.Length == 0)
            {
                return;
            }
            foreach (var ex in exceptions)
            {
                Exception found = null;
                if (ex is PiccoloRequestCompletionTimeoutException)
                {
                    found = ex;
                }
                else
                {
                    for (var inner = ex.InnerException; inner != null; inner = inner.InnerException)
                    {
                        if (inner is PiccoloRequestCompletionTimeoutException)
                        {
                            found = inner;
                            break;
                        }
                    }
                }
                if (found != null)
                {
                    TrackData.TrackPiccoloResponseLongTimeoutDurationExceeded(side.ToString());
                    return;
                }
            }
        }

        private bool IsProgrammerConnectedAndReady => _getProgrammerStatus.Invoke() == ProgrammerConnectionStatus.Ready;
        /// <summary>
        /// The is test also matches any type derived from TaskOpenProgrammerConnection.
        /// </summary>
        private bool IsProgrammerRecoveryTask(ICommunicationsTaskBase task) => task is Tasks.TaskOpenProgrammerConnection;
    }
}
