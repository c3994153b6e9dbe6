/*
 * Sends the Piccolo system power-off command to one side's device with false as its argument, the
 * same command the ship-mode task sends with true.
 */
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace ProFit.Framework.Communications.TasksAndTaskRunner.Tasks
{
    public class TaskLeaveUserControlDemoMode : CommunicationsTask
    {
        public TaskLeaveUserControlDemoMode(Side side)
            : base(side)
        {
        }

        public override bool IsWriteTask => true;

        protected override async Task ExecuteTaskImplAsync(ICommunicationsTaskDataProvider taskDataProvider, CancellationToken cancellationToken)
        {
            IPiccoloProtocolServices services = taskDataProvider.GetPiccoloProtocolServices(Side);

            // The command object comes from the side's protocol services. The task's cancellation
            // token is not handed to this call.
            ISysPowerOffV1Command powerOffCommand = services.Programming.Device.System.PowerOffV1;
            await powerOffCommand.PowerOffAsync(false).ConfigureAwait(false);
        }
    }
}
