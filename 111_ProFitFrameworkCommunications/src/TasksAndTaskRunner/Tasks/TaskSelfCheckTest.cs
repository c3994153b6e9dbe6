using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Fitting.Services.SelfCheck;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace ProFit.Framework.Communications.TasksAndTaskRunner.Tasks
{
    /// <summary>
    /// This is a task for performing self-diagnostics on a HearingAid from the
    /// viewpoint of the communications/hardware layers.
    /// </summary>
    internal class TaskSelfCheckTest : CommunicationsTask
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="side">The <see cref="Side" /> this task is for.</param>
        /// <exception cref="System.ArgumentNullException">side</exception>
        public TaskSelfCheckTest(Side side) : base(side) { }

        /// <summary>
        /// Indicates whether this task may write to or modify any data on the device, including digital parameter memory or firmware 
        /// or any internal state (such as warnings or -- in the future -- internal self check data) or is read-only.
        /// </summary>
        public override bool IsWriteTask => false;

        /// <summary>
        /// Executes the task implementation.
        /// </summary>
        /// <param name="taskDataProvider">The task data provider.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        protected override async Task ExecuteTaskImplAsync(ICommunicationsTaskDataProvider taskDataProvider, CancellationToken cancellationToken)
        {
            var service = taskDataProvider.GetHearingAidController(Side)?.GetComponent<ISelfCheckService>();
            // Without the self-check service the task does nothing and leaves the subscription in
            // place.
            if (service is not null)
            {
                await service.PerformDiagnosticsAsync().ConfigureAwait(false);

                // Unsubscribe feature completed
                await taskDataProvider.GetPiccoloProtocol(Side).SubscriptionManager.UserInterface.FeatureCompleted.UnsubscribeAsync().ConfigureAwait(false);
            }
        }
    }
}
