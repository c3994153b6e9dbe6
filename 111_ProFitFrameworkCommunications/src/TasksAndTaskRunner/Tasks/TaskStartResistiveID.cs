/*
 * Subscribes the device for Side to receiver status change events, as a write task that finishes
 * without error when the step does not apply.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using System.Threading;
using System.Threading.Tasks;

namespace ProFit.Framework.Communications.TasksAndTaskRunner.Tasks
{
    public class TaskStartResistiveID : CommunicationsTask
    {
        public TaskStartResistiveID(Side side) : base(side)
        {
        }

        protected override async Task ExecuteTaskImplAsync(ICommunicationsTaskDataProvider taskDataProvider, CancellationToken cancellationToken)
        {
            IDeviceModel deviceModel = taskDataProvider.GetDeviceModel(Side);

            // Skip RID when connected through the remote fitting programmer
            if (deviceModel.ProgrammerModel.IsZenrovioRemoteFittingProgrammer)
            {
                // Ends as a completed task with nothing sent to the device.
                return;
            }

            // A null FirmwareControl or a missing component leaves ridService null. The task then
            // ends without sending anything, the same as the early return above.
            var ridService = deviceModel.FirmwareControl?.GetComponent<PRINOZO.FCP.FirmwareServices.DigitalReceiverIdentification.IDigitalReceiverIdentification>();

            if (ridService != null)
            {
                // Send the Subscribe to Receiver Status Change events command
                await ridService.SubscribeToReceiverStatusChangedEventsIfNeededAsync().ConfigureAwait(false);
            }
        }

        public override bool IsWriteTask => true;
    }
}
