/*
 * Deletes the accessory pairing held in one slot by sending a Piccolo RF command. If the device
 * lacks the command or reports it as unsupported, the task does nothing and raises no error.
 */
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.FCP.ProgrammerSDK.BLE.Framework;
using ProFit.Framework.Communications.Interfaces;

namespace ProFit.Framework.Communications.TasksAndTaskRunner.Tasks
{
    public class TaskDeleteSlotBasedAccessoryPairing : CommunicationsTask
    {
        private readonly byte _slotIndex;

        public TaskDeleteSlotBasedAccessoryPairing(Side side, byte slotIndex) : base(side)
        {
            _slotIndex = slotIndex;
        }

        public override bool IsWriteTask => false;

        protected override async Task ExecuteTaskImplAsync(ICommunicationsTaskDataProvider taskDataProvider, CancellationToken cancellationToken)
        {
            var protocolServices = taskDataProvider.GetPiccoloProtocolServices(Side);
            
            var deleteAccessoryV1Command = protocolServices.Programming.Device.RF.DeleteAccessoryV1;
            // The property pattern matches only a non-null command whose IsSupported is true.
            if (deleteAccessoryV1Command is {IsSupported: true})
            {
                await deleteAccessoryV1Command.DeleteAccessoryAsync(_slotIndex).ConfigureAwait(false);
            }
        }
    }
}
