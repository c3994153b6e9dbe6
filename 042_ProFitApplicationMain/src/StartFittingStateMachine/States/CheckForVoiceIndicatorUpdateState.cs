/*
 * Checks each instrument for a voice indicator mismatch before fitting continues, but only when
 * the programmer is wireless. Device models are handled in parallel: outstanding writes are
 * awaited, pending changes are flushed with a write task, and then a mismatch-check task runs on
 * the communications task runner. Sides needing an update are merged into one shared value under a
 * lock. A single alert covering them is raised after every per-device task finishes. The next
 * state is always CheckRemTargetMatchState.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using PRINOZO.Common.Logging;

using ProFit.Framework.Communications;
using ProFit.Framework.Communications.TasksAndTaskRunner.Tasks;
using ProFit.Framework.Components;


namespace ProFit.Application.Main.StartFittingStateMachine.States
{
    public class CheckForVoiceIndicatorUpdateState : StartFittingStateBase
    {
        public CheckForVoiceIndicatorUpdateState(IStartFittingStateMachine stateMachine)
            : base(stateMachine)
        {
        }

        public override async Task<StartFittingStateBase> EnterAsync()
        {
            var sideToUpdate = FittingSide.None;
            // Guards sideToUpdate, which the parallel per-device tasks modify concurrently.
            var sideLock = new object();
            if (this.StateMachine.ProgrammerModel.IsProgrammerWireless)
            {
                await Task.WhenAll(
                    this.StateMachine.ActiveDeviceModels.Select(
                        deviceModel => Task.Run(
                            async () =>
                            {
                                // Zenrovio remote fitting programmers get 60 seconds to finish
                                // writing, others 10.
                                var writeTimeoutInSeconds = deviceModel.ProgrammerModel.IsZenrovioRemoteFittingProgrammer ? 60 : 10;
                                // Sampled before the wait, so the decision to flush reflects the
                                // pending state seen on entry.
                                var hasPendingValues = deviceModel.HasPendingChangesToWrite;
                                await deviceModel.WaitForWriteIsCompletedAsync(writeTimeoutInSeconds).ConfigureAwait(false);

                                if (hasPendingValues)
                                {
                                    var task = new TaskWriteChanges(deviceModel.Side, false);
                                    await CommunicationsManager.TaskRunner.ExecuteTaskAsync(task).ConfigureAwait(false);
                                }

                                var taskCheckForVoiceIndicatorMismatch = new TaskCheckForVoiceIndicatorMismatch(deviceModel.Side);
                                try
                                {
                                    await CommunicationsManager.TaskRunner.ExecuteTaskAsync(taskCheckForVoiceIndicatorMismatch).ConfigureAwait(false);
                                }
                                catch (Exception ex)
                                {
                                    // A failed check is logged and not rethrown, so one side's
                                    // error does not fail the other sides. The task's flag is
                                    // still read below.
                                    Log.Error("Start fitting", "Error checking for indicator mismatch.", ex);
                                }

                                var doVoiceIndicatorsRequireUpdate = taskCheckForVoiceIndicatorMismatch.DoVoiceIndicatorsRequireUpdate;
                                Log.Info(nameof(CheckForVoiceIndicatorUpdateState), $"Voice indicators require an update: {doVoiceIndicatorsRequireUpdate}, side: {deviceModel.Side}");

                                if (doVoiceIndicatorsRequireUpdate)
                                {
                                    // Without the lock, two sides finishing together could each
                                    // read the old value and one side would be lost.
                                    lock (sideLock)
                                    {
                                        sideToUpdate = sideToUpdate.AddSide(deviceModel.Side);
                                    }
                                }
                            }))).ConfigureAwait(false);
            }

            if (sideToUpdate != FittingSide.None)
            {
                CommUI.AlertToVoiceIndicatorUpdateNeeded(sideToUpdate);
            }

            return this.StateMachine.StateFactory.CreateStartFittingState<CheckRemTargetMatchState>();
        }
    }
}
