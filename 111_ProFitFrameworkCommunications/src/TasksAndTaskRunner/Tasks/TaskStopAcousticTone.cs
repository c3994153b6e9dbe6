/*
 * Stops the acoustic tone on the device for Side. It applies the same support check as
 * TaskStartAcousticTone and the same rule that a live-fitting device must be connected before the
 * generator is called.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.FirmwareServices.ToneGeneration;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ProFit.Framework.Communications.TasksAndTaskRunner.Tasks
{
    public class TaskStopAcousticTone : CommunicationsTask
    {
        public TaskStopAcousticTone(Side side) : base(side)
        {
        }

        public override bool IsWriteTask => true;

        protected override async Task ExecuteTaskImplAsync(ICommunicationsTaskDataProvider taskDataProvider, CancellationToken cancellationToken)
        {
            IDeviceModel deviceModel = taskDataProvider.GetDeviceModel(Side);
            if (!TaskStartAcousticTone.IsDeviceModelSupported(deviceModel))
            {
                throw new NotSupportedException("Device is not supported.");
            }

            // A device that is not in live fitting skips this check entirely. The exception is
            // thrown only when the device is in live fitting and also disconnected.
            if (deviceModel.IsInLiveFitting && !deviceModel.InstrumentConnectionStatusProvider.InstrumentConnectionStatus.IsConnected())
            {
                throw new Exception($"Cannot execute {nameof(TaskStopAcousticTone)} on a device that is not live and connected.");
            }

            IAcousticToneGenerator toneGenerator = deviceModel.FirmwareControl.GetComponent<IAcousticToneGenerator>();

            await toneGenerator.StopToneAsync().ConfigureAwait(false);
        }
    }
}
