using PRINOZO.App.HearingAid;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ProFit.Framework.Components;
using ProFit.Framework.Communications.TasksAndTaskRunner.Tasks;

namespace ProFit.Framework.Communications.TasksAndTaskRunner
{
    /// <summary>
    /// Starts device tasks for one side and keeps the link from each returned Task back to its
    /// communication task, so End and GetRunningTask can reach it.
    /// </summary>
    public sealed class FeatureCommandAgent
    {
        /// <summary> The task runner that is used to executue begin commands. </summary>
        public ICommunicationsTaskRunner TaskRunner { get; }

        /// <summary> The side (Left/Right) that commands applies to. </summary>
        public Side Side { get; }

        // Because the communications tasks implement only methods from the APM pattern (Begin.../End...) we use this dictionary to link
        // the device agent instance to the created tasks.
        private readonly Dictionary<Task, ICommunicationsTask> _startedTasks = new Dictionary<Task, ICommunicationsTask>();

        // The cancellation of each started task that can be cancelled (the feedback canceller initialization).
        private readonly Dictionary<Task, CancellationTokenSource> _cancellations = new Dictionary<Task, CancellationTokenSource>();

        /// <summary> Constructs the device agent. </summary>
        internal FeatureCommandAgent(ICommunicationsTaskRunner taskRunner, Side side)
        {
            Side = side;

            // This is a directional agent; if it was constructed for the RIGHT side it will return an agent for the RIGHT side.
            TaskRunner = taskRunner.ThrowIfNull(nameof(taskRunner));
        }

        #region Communication Tasks

        public IAsyncResult BeginDemoIndicator(string groupName, bool isVoice)
        {
            var task = new TaskIndicatorAccess(Side, groupName, isVoice);
            // The indicator demo task is not registered, so it cannot be passed to EndTask or
            // GetRunningTask.
            return TaskRunner.ExecuteTaskAsync(task);
        }

        public IAsyncResult BeginSwapFit(IMarketedHearingAidController mhacSource, RicReceiverType ricReceiverType, Matrix newMatrix,
                                         BteConnector connector, TubeSize tubeSize, Earpiece earpiece, Earbud earbud, ModelingVent vent, Guid? binauralSyncKey, Action<int> updateProgress)
        {
            var task = new TaskSwapFit(Side, mhacSource, ricReceiverType, newMatrix, connector, tubeSize, earpiece, earbud, vent, binauralSyncKey, updateProgress);
            var asyncTask = TaskRunner.ExecuteTaskAsync(task);
            _startedTasks.Add(asyncTask, task);
            return asyncTask;
        }

        public void EndSwapFit(IAsyncResult result) => EndTask<TaskSwapFit>(result);

        public IAsyncResult BeginSelfCheckBaseLine()
        {
            var task = new TaskSelfCheckBaseline(Side);
            var asyncTask = TaskRunner.ExecuteTaskAsync(task);
            _startedTasks.Add(asyncTask, task);
            return asyncTask;
        }

        public void EndSelfCheckBaseLine(IAsyncResult result) => EndTask<TaskSelfCheckBaseline>(result);

        public IAsyncResult BeginSelfCheckTest()
        {
            var task = new TaskSelfCheckTest(Side);
            var asyncTask = TaskRunner.ExecuteTaskAsync(task);
            _startedTasks.Add(asyncTask, task);
            return asyncTask;
        }

        public void EndSelfCheckTest(IAsyncResult result) => EndTask<TaskSelfCheckTest>(result);

        public IAsyncResult BeginSelfCheckClear()
        {
            var task = new TaskSelfCheckClear(Side);
            var asyncTask = TaskRunner.ExecuteTaskAsync(task);
            _startedTasks.Add(asyncTask, task);
            return asyncTask;
        }

        public void EndSelfCheckClear(IAsyncResult result) => EndTask<TaskSelfCheckClear>(result);

        /// <summary>
        /// Starts the feedback canceller initialization of the given side (or both); CancelFBCInitialization stops it
        /// through the token it runs with.
        /// </summary>
        public IAsyncResult BeginPerformFBCInitialization(FittingSide side)
        {
            var task = new TaskFeedbackCanceller2(side);
            var cancellation = new CancellationTokenSource();
            var asyncTask = TaskRunner.ExecuteTaskAsync(task, cancellation.Token);
            _startedTasks.Add(asyncTask, task);
            _cancellations[asyncTask] = cancellation;
            return asyncTask;
        }

        public void CancelFBCInitialization(IAsyncResult result)
        {
            if (result is Task asyncTask && _cancellations.TryGetValue(asyncTask, out var cancellation))
            {
                cancellation.Cancel();
            }
        }


        #endregion

        #region Utility Methods

        /// <summary>
        /// Prepares the class to be shut down.
        /// </summary>
        public void Shutdown()
        {
            // Clear the list of started tasks.
            _startedTasks.Clear();
            _cancellations.Clear();
        }

        /// <summary>
        /// A result that is not registered is ignored without error. A registered result of the
        /// wrong task type throws and stays registered.
        /// </summary>
        private void EndTask<T>(IAsyncResult result) where T : CommunicationsTask
        {
            // ASSERT: Type of task matches result type.
            // We can discard the result, we're actually interested in the accompanying communication task, which this APM pattern does not support.
            if (result is Task asyncTask && _startedTasks.ContainsKey(asyncTask))
            {
                if (_startedTasks[asyncTask] is T runningTask)
                {
                    // Blocks until the task finishes. If Wait throws, the entry is not removed.
                    asyncTask.Wait();
                    if (runningTask.Exception != null)
                    {
                        // Rethrows the Task's AggregateException, or the communication task's own
                        // exception when the runner returned false instead of faulting.
                        throw asyncTask.Exception ?? runningTask.Exception;
                    }
                }
                else
                {
                    throw new ArgumentException(FormattableString.Invariant($"Invalid {nameof(IAsyncResult)} argument. Expecting an argument of type {typeof(T).Name}."));
                }
                _startedTasks.Remove(asyncTask);
            }
        }

        /// <summary>
        /// Returns null for an unregistered Task, so results already ended, or cleared by Shutdown,
        /// give null rather than an error.
        /// </summary>
        public T GetRunningTask<T>(IAsyncResult result) where T : CommunicationsTask
        {
            if (result is Task asyncTask)
            {
                // ASSERT: Check if we have a task.  If return null.
                if (_startedTasks.TryGetValue(asyncTask, out var pending))
                {
                    // ASSERT: Check that the task is in fact of type T.  If not then throw an exception.
                    if (pending is T runningTask)
                    {
                        return runningTask;
                    }
                    else
                    {
                        throw new ArgumentException(FormattableString.Invariant($"Invalid {nameof(IAsyncResult)} argument. This result does not come from a communication task of type {typeof(T).Name}."));
                    }
                }
                else
                {
                    return null;
                }
            }
            else
            {
                throw new ArgumentException(FormattableString.Invariant($"Invalid {nameof(IAsyncResult)} argument"));
            }
        }

        #endregion
    }
}
