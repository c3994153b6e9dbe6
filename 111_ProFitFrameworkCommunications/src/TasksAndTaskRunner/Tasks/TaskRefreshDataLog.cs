/*
 * Refreshes the data log of the hearing aid on one side by calling its basic data log service and
 * returning that call's task without awaiting it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.Fitting.Services.DataLog;

namespace ProFit.Framework.Communications.TasksAndTaskRunner.Tasks
{
    public class TaskRefreshDataLog : CommunicationsTask
    {
        public TaskRefreshDataLog(Side side) : base(side)
        {

        }

        public override bool IsWriteTask => false;

        protected override Task ExecuteTaskImplAsync(ICommunicationsTaskDataProvider taskDataProvider,
            CancellationToken cancellationToken)
        {
            var dataLogFittingService = taskDataProvider.GetHearingAidController(this.Side)?.GetComponent<IBasicDataLogService>();
            return dataLogFittingService.RefreshDataLogAsync();
        }

        /// <summary>
        /// A failure counts as a disconnection only when the task holds an exception, was not
        /// aborted, and the side's device model reports the instrument as not connected. If any one
        /// of these conditions is not met, the method returns false.
        /// </summary>
        public override bool CheckForDisconnection(ICommunicationsTaskDataProvider taskDataProvider)
        {
            return (this.Exception != null && this.Status != CommunicationsTaskStatus.Aborted && !taskDataProvider.GetDeviceModel(Side).InstrumentConnectionStatusProvider.InstrumentConnectionStatus.IsConnected());
        }
    }
}
