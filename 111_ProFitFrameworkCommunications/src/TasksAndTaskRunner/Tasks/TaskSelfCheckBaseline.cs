using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Fitting.Services.SelfCheck;
using ProFit.Framework.Communications.Exceptions;
using ProFit.Framework.Components;

namespace ProFit.Framework.Communications.TasksAndTaskRunner.Tasks
{
    /// <summary>
    /// This is a task that records the diagnostic baseline for the self-diagnostic results and
    /// saves it to the hearing aid.
    /// </summary>
    internal class TaskSelfCheckBaseline : CommunicationsTask
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="side">The <see cref="Side" /> this task is for.</param>
        /// <exception cref="System.ArgumentNullException">side</exception>
        public TaskSelfCheckBaseline(Side side) : base(side) { }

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
        /// <exception cref="SelfDiagnosticsFailException"></exception>
        protected override async Task ExecuteTaskImplAsync(ICommunicationsTaskDataProvider taskDataProvider, CancellationToken cancellationToken)
        {
            var service = taskDataProvider.GetHearingAidController(Side)?.GetComponent<ISelfCheckService>();

            // No controller or no self-check component means there is nothing to record, and the
            // task ends without error.
            if (service is null) return;

            await service.RecordDiagnosticBaselineAsync().ConfigureAwait(false);

            // Confirm baseline stored correctly
            if (service.IsBaselineAttempted && !service.IsBaselineCaptured)
            {
                throw new SelfDiagnosticsFailException(Side.ToFittingSide(), "Self Diagnostics Baseline operations failed.", null);
            }
        }
    }
}
