/*
 * Tells the device on one side, through the Piccolo protocol's programming service, to refresh all
 * of its contexts, and reports this as a write task. The call takes no arguments and returns no
 * result, and the cancellation token is not passed to it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using PRINOZO.Common.Logging;
using PRINOZO.FCP.FirmwareControl;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.Framework.Communications.TasksAndTaskRunner.Tasks
{
    public class TaskRefreshContexts : CommunicationsTask
    {
        public TaskRefreshContexts(Side side) : base(side)
        {
        }

        public override bool IsWriteTask => true;

        protected override async Task ExecuteTaskImplAsync(ICommunicationsTaskDataProvider taskDataProvider,
            CancellationToken cancellationToken)
        {
            await taskDataProvider.GetPiccoloProtocol(this.Side).Services.Programming.Lpi.RefreshContextsV1.RefreshAllContextsAsync().ConfigureAwait(false);
        }
    }
}
