using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Fitting.Services.SelfCheck;

namespace ProFit.Framework.Communications.TasksAndTaskRunner.Tasks
{
    /// <summary>
    /// This is a task for performing self-diagnostics on a HearingAid from the
    /// viewpoint of the communications/hardware layers.
    /// </summary>
    internal class TaskSelfCheckClear : CommunicationsTask
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="side">The <see cref="Side" /> this task is for.</param>
        /// <exception cref="System.ArgumentNullException">side</exception>
        public TaskSelfCheckClear(Side side) : base(side) { }

        /// <summary>
        /// Indicates whether this task may write to or modify any data on the device, including digital parameter memory or firmware 
        /// or any internal state (such as warnings or -- in the future -- internal self check data) or is read-only.
        /// </summary>
        public override bool IsWriteTask => true;

        /// <summary>
        /// Executes the task implementation.
        /// </summary>
        /// <param name="taskDataProvider">The task data provider.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        protected override async Task ExecuteTaskImplAsync(ICommunicationsTaskDataProvider taskDataProvider, CancellationToken cancellationToken)
        {
            var service = taskDataProvider.GetHearingAidController(Side)?.GetComponent<ISelfCheckService>();
            // Devices without a controller or self-check component are skipped silently.
            if (service is not null)
            {
                await service.ClearTestDataAsync().ConfigureAwait(false);
            }
        }
    }
}
