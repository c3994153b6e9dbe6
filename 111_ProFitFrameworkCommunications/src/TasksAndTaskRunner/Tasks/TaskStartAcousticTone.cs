/*
 * Starts a firmware-generated acoustic tone on the device for Side, either steady or pulsed. It
 * first requires the device model to offer an IAcousticToneGenerator, then rejects a live-fitting
 * device that is not connected, and only then asks the generator to start. TaskStopAcousticTone
 * uses the same support check and connection rule to stop the tone.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.FirmwareServices.ToneGeneration;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ProFit.Framework.Communications.TasksAndTaskRunner.Tasks
{
    public class TaskStartAcousticTone : CommunicationsTask
    {
        private readonly int _frequency;
        private readonly double _level;
        private readonly bool _isPulsed;

        /// <summary>
        /// A pulsed tone repeats 192 ms of sound and 225 ms of silence, giving one cycle every 417
        /// ms.
        /// </summary>
        private const int PulsedTonePlayInMilliseconds = 192;
        private const int PulsedToneSilenceInMilliseconds = 225;

        /// <summary>
        /// Returns false when the model has no FirmwareControl as well as when the generator
        /// component is not supported.
        /// </summary>
        public static bool IsDeviceModelSupported(IDeviceModel deviceModel)
        {
            return deviceModel.FirmwareControl?.IsComponentSupported<IAcousticToneGenerator>() ?? false;
        }

        public TaskStartAcousticTone(Side side, int frequency, double level, bool isPulsed) : base(side)
        {
            _frequency = frequency;
            _level = level;
            _isPulsed = isPulsed;
        }

        public override bool IsWriteTask => true;

        protected override async Task ExecuteTaskImplAsync(ICommunicationsTaskDataProvider taskDataProvider, CancellationToken cancellationToken)
        {
            IDeviceModel deviceModel = taskDataProvider.GetDeviceModel(Side);
            if (!IsDeviceModelSupported(deviceModel))
            {
                throw new NotSupportedException("Device is not supported.");
            }

            // The connection check applies only in live fitting. A device that is not in live
            // fitting goes on to the generator call whatever its connection state.
            if (deviceModel.IsInLiveFitting && !deviceModel.InstrumentConnectionStatusProvider.InstrumentConnectionStatus.IsConnected())
            {
                throw new Exception($"Cannot execute {nameof(TaskStartAcousticTone)} on a device that is not live and connected.");
            }

            IAcousticToneGenerator toneGenerator = deviceModel.FirmwareControl.GetComponent<IAcousticToneGenerator>();

            if (_isPulsed)
            {
                TimeSpan playInterval = TimeSpan.FromMilliseconds(PulsedTonePlayInMilliseconds);
                TimeSpan silenceInterval = TimeSpan.FromMilliseconds(PulsedToneSilenceInMilliseconds);
                await toneGenerator.StartRepeatingToneAsync(_frequency, _level, playInterval, silenceInterval).ConfigureAwait(false);
            }
            else
            {
                await toneGenerator.StartToneAsync(_frequency, _level).ConfigureAwait(false);
            }
        }
    }
}
