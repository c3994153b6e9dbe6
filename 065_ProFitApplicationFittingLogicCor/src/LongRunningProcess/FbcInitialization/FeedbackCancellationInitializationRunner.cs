/*
 * Runs feedback cancellation initialization on one or both sides through the long-running process
 * base. SetupSidesToRun checks that the requested side can run, loads that side's processes,
 * subscribes to their progress and, for binaural runs, links each process to its partner. Progress
 * events are re-raised from the runner, and the subscription is removed when a side completes.
 * Overall progress and status are the lowest of the side values.
 */
using System;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using ProFit.Application.FittingLogicCore.LongRunningProcessRunner;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingLogicCore.LongRunningProcess.FbcInitialization
{
    public class FeedbackCancellationInitializationRunner : LongRunningProcessRunnerBase
    {
        private readonly IReadOnlyPair<IMonauralFbcInitialization> _talnomexProcesses;

        public event EventHandler<MonauralFbcProgress> ProgressUpdated;

        public FeedbackCancellationInitializationRunner(IReadOnlyPair<IMonauralFbcInitialization> talnomexProcesses)
        {
            talnomexProcesses.ThrowIfNullOrEmpty(nameof(talnomexProcesses));
            _talnomexProcesses = talnomexProcesses;
        }

        public FittingSide CanExecute(FittingSide checkSide)
        {
            // Narrows the pair to the requested side first, so only sides inside checkSide can be
            // reported as executable.
            var skipValue = _talnomexProcesses.ViewFrom(checkSide);
            return skipValue.GetTrueSide(f => f.CanExecute());
        }

        protected override void OnMonauralProcessComplete(IMonauralLongRunningProcess process)
        {
            if (process is IMonauralFbcInitialization talnomex)
            {
                talnomex.ProgressUpdated -= Process_ProgressUpdated;

            }
        }

        protected override void SetupSidesToRun(FittingSide side)
        {
            // Judged over both processes, before narrowing to the requested side.
            var willExecute = _talnomexProcesses.GetTrueSide(process => process.CanExecute());

            // Throws when the requested side is not covered by the sides able to run.
            if (!willExecute.IsSideIncluded(side))
            {
                throw new InvalidOperationException($"Selected side cannot be executed for the current state. Please use {nameof(CanExecute)}(FittingSide) to coerce attempted side to one that is capable of executing.");
            }

            var processes = _talnomexProcesses.ViewFrom(side);

            InternalProcesses.SetValues(processes.Left, processes.Right);

            processes.ForEach(p =>
            {
                p.ProgressUpdated += Process_ProgressUpdated;
            });

            // Only in binaural runs does each process get its partner.
            if (side == FittingSide.Binaural)
            {
                processes.Left.EnableBinauralExecution(processes.Right);
                processes.Right.EnableBinauralExecution(processes.Left);
            }
        }


        private void Process_ProgressUpdated(object sender, MonauralFbcProgress progress)
        {
            ProgressUpdated?.Invoke(this, progress);
        }

        protected override int CalculateProgress(IReadOnlyPair<int> sideValues)
        {
            // With no side values the progress is 0; otherwise the slower side wins, so left 80
            // and right 40 gives 40.
            if (!sideValues.Any())
            {
                return 0;
            }

            return sideValues.Min();
        }

        protected override LongRunningProcessState CalculateStatus(IReadOnlyPair<LongRunningProcessState> sideValues)
        {
            // Only states ordered at or above NotStarted count; if none remain, NotStarted is
            // reported. Otherwise the lowest state is reported.
            var startedSideValues = sideValues.Where(x => x >= LongRunningProcessState.NotStarted);
            if (!startedSideValues.Any())
            {
                return LongRunningProcessState.NotStarted;
            }

            return startedSideValues.Min();
        }
    }
}
