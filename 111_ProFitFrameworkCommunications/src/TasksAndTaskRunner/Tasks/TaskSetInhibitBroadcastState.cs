/*
 * Sets the stop-broadcasting RF control flag on one side's device to the value given at
 * construction.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace ProFit.Framework.Communications.TasksAndTaskRunner.Tasks
{
    public class TaskSetInhibitBroadcastState : CommunicationsTask
    {
        private readonly bool _inhibitBroadcast;
        public TaskSetInhibitBroadcastState(Side side, bool inhibitBroadcast) : base(side) => _inhibitBroadcast = inhibitBroadcast;
        public override bool IsWriteTask => true;

        protected override async Task ExecuteTaskImplAsync(ICommunicationsTaskDataProvider taskDataProvider, CancellationToken cancellationToken)
        {
            IProgrammingService programmingService = taskDataProvider.GetPiccoloProtocol(Side).Services.Programming;

            // A device without the SetControlFlagsV2a service is skipped, and the task then
            // completes without sending anything or raising an error.
            if (programmingService.Device.RF.SetControlFlagsV2a.IsSupported)
            {
                await programmingService.Device.RF.SetControlFlagsV2a.SetControlFlagsAsync(_inhibitBroadcast, RfSetControlFlagsV2aControlFlags.StopBroadcasting).ConfigureAwait(false);
            }
        }
    }
}
