/*
 * Shares one task between the two sides of a binaural run, so that both ears bind to a single
 * piece of work. The call for the host side creates the task for the binaural fitting side and
 * signals an auto-reset wait handle. The call for the other side waits up to one second for that
 * signal and then returns the same stored task. In monaural runs, each call creates a fresh task
 * for its own side. RunTaskAsync awaits the resulting pair and picks out the caller's side.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingLogicCore.LongRunningProcess.FbcInitialization
{
    public class BinauralLinkedTask<TContext, T> : IDisposable
    {
        private string LogName { get; set; } = "";
        /// <summary>
        /// Auto-reset: one Set releases one WaitOne. If the host signals first, the signal stays
        /// set until the other side consumes it.
        /// </summary>
        private EventWaitHandle WaitHandle { get; } = new EventWaitHandle(false, EventResetMode.AutoReset);

        public BinauralLinkedTask(BinauralTaskDelegate<TContext, T> taskFactory, Side hostSide)
        {
            TaskFactory = taskFactory;
            HostSide = hostSide;
        }

        public Side HostSide { get; }
        public BinauralTaskDelegate<TContext, T> TaskFactory { get; }

        private Task<IReadOnlyPair<T>> ExecutingTask { get; set; }

        private IBasicLog Logger { get; set; }

        public void Dispose()
        {
            ExecutingTask?.Dispose();
            WaitHandle.Dispose();
        }

        public async Task<T> RunTaskAsync(TContext context, Side thisSide, bool isBinauralExecution)
        {
            var pair = await RunTaskPairAsync(context, thisSide, isBinauralExecution);
            // The pair holds a result per side; only the caller's entry is returned.
            return pair[thisSide];
        }

        internal void AddLogging(IBasicLog logger, string logName)
        {
            Logger = logger;
            LogName = logName;
        }

        private Task<IReadOnlyPair<T>> RunTaskPairAsync(TContext context, Side thisSide, bool isBinauralExecution)
        {
            if (!isBinauralExecution)
            {
                // Overwrites any stored task and passes only this side, so no binding to a partner
                // happens.
                ExecutingTask = TaskFactory(context, thisSide.ToFittingSide());
            }
            else
            {
                // While a task is running, every caller gets that task back and the wait handle is
                // left untouched.
                if (ExecutingTask?.Status.Equals(TaskStatus.Running) == true)
                {
                    return ExecutingTask;
                }

                if (thisSide == HostSide)
                {
                    Logger?.Info($"Initializing Host Task: {LogName}");
                    ExecutingTask = TaskFactory(context, FittingSide.Binaural);
                    WaitHandle.Set();
                }
                else
                {
                    // The host call must reach Set before, or within one second after, this wait
                    // starts; otherwise TimeoutException is thrown and no task is returned.
                    if (!WaitHandle.WaitOne(TimeSpan.FromSeconds(1)))
                    {
                        var errorMessage = $"Failed to start Host Task";
                        if (!string.IsNullOrEmpty(LogName))
                            errorMessage += $": {LogName}";
                        throw new TimeoutException(errorMessage);
                    }
                    Logger?.Info($"Binding to Host Task: {LogName}");
                }
            }

            return ExecutingTask;
        }
    }
}
