using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using ProFit.Application.FittingLogicCore.LongRunningProcess;
using ProFit.Framework.Components;

#nullable enable

namespace ProFit.Application.FittingLogicCore.LongRunningProcessRunner
{
    /// <summary>
    /// Provides a way to start and manage (cancel, pause, etc.) a long running process on the fitting application.
    /// </summary>
    /// <remarks>
    /// We have specified that a 'Long Running Process' is a distinct type of process as these are subject to different
    /// rules of engagement and in turn managed and controlled in a specific way in our fitting application that differs
    /// from other processes in the prflt file.
    /// For example, the one and only example we have (we hope) is the Firmware Update so I will use that for telling
    /// you what NOT to do!  DO NOT do things like what I have explained here...
    /// - Do NOT open multiple instances of the firmware update you perform the update on with the same device(s).
    ///   The behaviour will be undefined.
    /// - Do NOT perform a firmware update and partial update over the same device(s) as per the firmware update.
    ///   Again, the behaviour will be undefined.
    /// ie:  Only perform a long running process as soon as you possibly can on the same device(s) without considering
    ///      the needs/requirements of anything else.
    /// If we come a time where we specifically want to implement something that does not fit these parameters we will
    /// consider this as I really do not want to encourage the parallelisation of processes as this is not our usual
    /// design ethos in the fitting application and will potentially throw a ton of race conditions etc over the place.
    /// Just quickly iterate on an MVP and we can reassess things as we go!
    /// </remarks>
    public abstract class LongRunningProcessRunnerBase : ILongRunningProcessRunner
    {
        /// <summary>
        /// Contains all the <see cref="IMonauralLongRunningProcess"/> for this runner.
        /// </summary>
        private IPair<IMonauralLongRunningProcess> _internalProcesses = new Pair<IMonauralLongRunningProcess>();

        /// <summary>
        /// Contains the progress of all the <see cref="IMonauralLongRunningProcess"/> for this runner.
        /// </summary>
        private readonly IBinauralValueCalculator<int> _progressPercent;

        /// <summary>
        /// Contains the status of all the <see cref="IMonauralLongRunningProcess"/> for this runner.
        /// </summary>
        private readonly IBinauralValueCalculator<LongRunningProcessState> _status;

        /// <summary>
        /// Initializes a new instance of the <see cref="LongRunningProcessRunnerBase"/> class.
        /// </summary>
        public LongRunningProcessRunnerBase()
        {
            // Until a side reports progress its value stays at -1, so a side that has not reported
            // yet can be told apart from one at 0%.
            _progressPercent = new BinauralValueCalculator<int>(
                                                                Pair.Create<int>(_ =>
                                                                                            {
                                                                                                       return -1;
                                                                                                   }), pair =>
                                                                                                       {
                                                                                                           // Only the activated sides are passed to the derived
                                                                                                           // class, so a side with no process never affects the
                                                                                                           // combined progress.
                                                                                                           return CalculateProgress(pair.ViewFrom(ActivatedSides));
                                                                                                       });

            // Each side starts as NotStarted; the combined status comes from the derived class and
            // covers only the activated sides.
            _status = new BinauralValueCalculator<LongRunningProcessState>(
                                                                            Pair.Create<LongRunningProcessState>(_ => LongRunningProcessState.NotStarted), pair =>
                                                                                                                                                  {
                                                                                                                                                             return CalculateStatus(pair.ViewFrom(ActivatedSides));
                                                                                                                                                         });
        }

        protected IPair<IMonauralLongRunningProcess> InternalProcesses => _internalProcesses;

        /// <inheritdoc/>
        public IReadOnlyBinauralValueCalculator<LongRunningProcessState> Status => _status;

        /// <inheritdoc/>
        public IReadOnlyBinauralValueCalculator<int> ProgressPercent => _progressPercent;

        /// <inheritdoc/>
        public FittingSide ActivatedSides => _internalProcesses?.SupportedSide ?? FittingSide.None;

        /// <inheritdoc/>
        public Task RunAsync(FittingSide side)
        {
            // A run may start again only when the combined status is neither Running nor Paused,
            // so a finished or cancelled run can be restarted.
            if (Status.Binaural == LongRunningProcessState.Running ||
                Status.Binaural == LongRunningProcessState.Paused)
            {
                throw new InvalidOperationException("Cannot start the long running process (already running).");
            }

            // Each run gets a fresh pair, so processes and handlers from an earlier run are not
            // reused; the derived class must fill it again in SetupSidesToRun.
            _internalProcesses = new Pair<IMonauralLongRunningProcess>();
            this.SetupSidesToRun(side);

            // If the derived class does not set up every requested side, the run fails here,
            // before any handler is attached or any process begins.
            if (!_internalProcesses.SupportedSide.IsSideIncluded(side))
            {
                throw new InvalidOperationException(FormattableString.Invariant(
                                                                                $"The request has been made to run a long running process for {side} but the {nameof(InternalProcesses)} does not indicate that {side} is supported. Please implement {nameof(SetupSidesToRun)} so the {side} is supported."));
            }

            // Each requested side runs on its own thread-pool task, and the returned task
            // completes only when every side has finished.
            return Task.WhenAll(InternalProcesses.ViewFrom(side).Convert<Task>(process =>
                                                                               {
                                                                                   // The handlers are attached before BeginAsync, so
                                                                                   // status and progress raised right at the start are
                                                                                   // not missed.
                                                                                   process.StatusChanged += MonauralProcess_StatusChanged;
                                                                                   process.ProgressChanged += MonauralProcess_ProgressChanged;

                                                                                   return Task.Run(async () =>
                                                                                                   {
                                                                                                       try
                                                                                                       {
                                                                                                           await process.BeginAsync();
                                                                                                       }
                                                                                                       finally
                                                                                                       {
                                                                                                           // This runs after both success and failure, so the
                                                                                                           // handlers never outlive the process;
                                                                                                           // DetachFromUpdateEvents throws if the process still
                                                                                                           // reports InProgress.
                                                                                                           DetachFromUpdateEvents(process);
                                                                                                           // OnMonauralProcessComplete is called once per side,
                                                                                                           // in the order the sides finish, and runs on the
                                                                                                           // pool thread rather than the caller's.
                                                                                                           this.OnMonauralProcessComplete(process);
                                                                                                       }
                                                                                                   });
                                                                               }));
        }

        /// <inheritdoc/>
        public IReadOnlyPair<bool> CanCancel()
        {
            // This reads the current pair, so before the first RunAsync it reflects the initial
            // empty pair.
            return InternalProcesses.Convert(s => s.CanCancel);
        }

        /// <inheritdoc/>
        public async Task<bool> CancelAsync(FittingSide side)
        {
            var tasks = new List<Task<bool>>();

            foreach (IMonauralLongRunningProcess update in _internalProcesses.ViewFrom(side))
            {
                tasks.Add(CancelSingleSideAsync(update));
            }

            // The result is true only if every requested side cancelled; with no processes for the
            // side, All returns true.
            return (await Task.WhenAll(tasks)).All(x => x);
        }

        /// <summary>
        /// Cancels the process.
        /// </summary>
        /// <param name="update">The update to cancel.</param>
        /// <returns>True if successfully cancelled; otherwise false.</returns>
        private async Task<bool> CancelSingleSideAsync(IMonauralLongRunningProcess update)
        {
            var cancelled = await update.CancelAsync(CancellationReason.CancelledByUser);

            // The handlers stay attached when cancellation is refused, so the process keeps
            // reporting status and progress.
            if (cancelled)
            {
                DetachFromUpdateEvents(update);

                return true;
            }

            return false;
        }

        private void DetachFromUpdateEvents(IMonauralLongRunningProcess update)
        {
            // Unsubscribing from a process that is still running would freeze its last reported
            // status and progress, so this is rejected.
            if (update.Status.InProgress())
            {
                throw new InvalidOperationException(
                                                    FormattableString.Invariant($"We expected the monaural process to be finished at this point but it was {update.Status}"));
            }

            update.StatusChanged -= MonauralProcess_StatusChanged;
            update.ProgressChanged -= MonauralProcess_ProgressChanged;
        }

        /// <summary>
        /// The sender is matched by Equals against the current pair to find its side, so a process
        /// that is not in that pair cannot be mapped to a side.
        /// </summary>
        protected virtual void MonauralProcess_StatusChanged(object sender, LongRunningProcessState e)
        {
            var side = InternalProcesses.GetTrueSide(x => x.Equals(sender));
            _status[side] = e;
        }

        protected virtual void MonauralProcess_ProgressChanged(object sender, int e)
        {
            var side = InternalProcesses.GetTrueSide(x => x.Equals(sender));
            _progressPercent[side] = e;
        }

        /// <summary>
        /// Override this to react as each side ends, whether it succeeded, failed or was cancelled.
        /// </summary>
        protected virtual void OnMonauralProcessComplete(IMonauralLongRunningProcess process)
        {
        }

        /// <summary>
        /// Sets up the process for the requested sides.
        /// </summary>
        /// <param name="side">The side(s) that require setting up the process for.</param>
        /// <remarks>
        /// Implementing classes should populate <see cref="InternalProcesses"/> with the relevant process/s before
        /// execution order is returned.
        /// </remarks>
        protected abstract void SetupSidesToRun(FittingSide side);

        /// <summary>
        /// Calculates the status of the logic running for both sides.
        /// </summary>
        /// <param name="sideValues">Holds the <see cref="LongRunningProcessState"/> values that need to be combined to return a single value.</param>
        /// <returns>The left and right process values combined to indicate a single value.</returns>
        /// <remarks>
        /// The concrete class must implement this method to give correct process status feedback.
        /// </remarks>
        [SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "We use attributes to make the null checks.")]
        protected abstract LongRunningProcessState CalculateStatus(IReadOnlyPair<LongRunningProcessState> sideValues);

        /// <summary>
        /// Calculates the progress of the logic running for both sides.
        /// </summary>
        /// <param name="sideValues">Holds the <see cref="int"/> values that need to be combined to return a single value.</param>
        /// <returns>The left and right process values combined to indicate a single value.</returns>
        /// <remarks>
        /// The concrete class must implement this method to give correct process status feedback.
        /// </remarks>
        [SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "We use attributes to make the null checks.")]
        protected abstract int CalculateProgress(IReadOnlyPair<int> sideValues);
    }
}
