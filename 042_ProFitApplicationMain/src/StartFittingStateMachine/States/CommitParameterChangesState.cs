/*
 * Writes pending parameter changes to every connected instrument in parallel, one task per device
 * on its own task runner. It waits for all writes before moving to NavigateToStartingViewState.
 */
using System.Linq;
using System.Threading.Tasks;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.TasksAndTaskRunner.Tasks;

namespace ProFit.Application.Main.StartFittingStateMachine.States
{
    using System.Collections.Generic;

    public class CommitParameterChangesState : StartFittingStateBase
    {
        public CommitParameterChangesState(IStartFittingStateMachine stateMachine)
            : base(stateMachine)
        {
        }

        public override async Task<StartFittingStateBase> EnterAsync()
        {
            var taskList = new List<Task>();
            // Disconnected devices are skipped, so no write is attempted for them.
            foreach (var deviceModel in this.StateMachine.ActiveDeviceModels.Where(x => x.InstrumentConnectionStatusProvider.InstrumentConnectionStatus.IsConnected()))
            {
                var task = new TaskWriteParameterChanges(deviceModel.Side);
                taskList.Add(deviceModel.CommunicationsManager.TaskRunner.ExecuteTaskAsync(task));
            }

            // If any write fails, the awaited WhenAll rethrows after all tasks finish, and no next
            // state is returned.
            await Task.WhenAll(taskList).ConfigureAwait(false);

            return this.StateMachine.StateFactory.CreateStartFittingState<NavigateToStartingViewState>();
        }
    }
}
