/*
 * Plays a single acoustic tone of a given frequency, level and duration on one side's device
 * through the firmware tone generator. It first rejects device models that TaskStartAcousticTone
 * does not support. It then rejects a live-fitting device that is not connected. Only after both
 * checks does it fetch the generator component and await playback.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.FirmwareServices.ToneGeneration;

namespace ProFit.Framework.Communications.TasksAndTaskRunner.Tasks
{
    public class TaskPlayAcousticTone : CommunicationsTask
    {
        private readonly int _frequency;
        private readonly double _level;
        private readonly TimeSpan _toneDuration;

        public TaskPlayAcousticTone(Side side, int frequency, double level, TimeSpan toneDuration)
            : base(side)
        {
            _frequency = frequency;
            _level = level;
            _toneDuration = toneDuration;
        }

        public override bool IsWriteTask => true;

        protected override async Task ExecuteTaskImplAsync(ICommunicationsTaskDataProvider taskDataProvider, CancellationToken cancellationToken)
        {
            IDeviceModel deviceModel = taskDataProvider.GetDeviceModel(Side);

            // The support check is shared with the start-tone task, so both tone tasks accept the
            // same device models.
            if (!TaskStartAcousticTone.IsDeviceModelSupported(deviceModel))
            {
                throw new NotSupportedException("Device is not supported.");
            }

            // Unlike the mute tasks, the guard here checks live fitting first, but it throws in
            // the same single case: live fitting while not connected.
            if (deviceModel.IsInLiveFitting && !deviceModel.InstrumentConnectionStatusProvider.InstrumentConnectionStatus.IsConnected())
            {
                throw new Exception("Cannot execute TaskPlayAcousticTone on a device that is not live and connected.");
            }

            IAcousticToneGenerator toneGenerator = deviceModel.FirmwareControl.GetComponent<IAcousticToneGenerator>();

            await toneGenerator.PlayToneAsync(_frequency, _level, _toneDuration).ConfigureAwait(false);
        }
    }
}
