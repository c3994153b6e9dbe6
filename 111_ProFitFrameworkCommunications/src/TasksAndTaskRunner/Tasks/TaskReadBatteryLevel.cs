/*
 * Reads the battery status of one side's device with the Piccolo GetBatteryStatusV1 command and
 * returns only its Level field as an int.
 */
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace ProFit.Framework.Communications.TasksAndTaskRunner.Tasks
{
    public class TaskReadBatteryLevel : CommunicationsTask<int>
    {
        public TaskReadBatteryLevel(Side side)
            : base(side)
        {
        }

        protected override async Task<int> ExecuteTaskImplAsync(ICommunicationsTaskDataProvider taskDataProvider, System.Threading.CancellationToken cancellationToken = new System.Threading.CancellationToken())
        {
            var getBatteryStatusV1Command = taskDataProvider.GetPiccoloProtocolServices(Side).Programming.Device.System.GetBatteryStatusV1;

            // The cancellation token is not passed on; the read is awaited, and the rest of the
            // status is discarded.
            return (await getBatteryStatusV1Command.GetBatteryStatusAsync().ConfigureAwait(false)).Level;
        }

        public override bool IsWriteTask => false;
    }
}
