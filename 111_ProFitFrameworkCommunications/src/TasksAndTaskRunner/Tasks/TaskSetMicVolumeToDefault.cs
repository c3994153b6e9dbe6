/*
 * Restores one side's volume to the last known default level by sending a set-volume feature
 * command through the protocol's command processor.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace ProFit.Framework.Communications.TasksAndTaskRunner.Tasks
{
    public class TaskSetMicVolumeToDefault : CommunicationsTask
    {
        public TaskSetMicVolumeToDefault(Side side) : base(side) { }

        public override bool IsWriteTask => true;

        protected override async Task ExecuteTaskImplAsync(ICommunicationsTaskDataProvider taskDataProvider, CancellationToken cancellationToken)
        {
            var protocol = taskDataProvider.GetPiccoloProtocol(Side);
            var piccoloCommandProcessor = protocol.GetComponent<PRINOZO.FCP.Protocols.Piccolo.IPiccoloCommandProcessor>();

            var deviceModel = taskDataProvider.GetDeviceModel(Side);
            
            // Nothing is sent during a firmware update fitting or when no default volume level has
            // been recorded, and in that case the task succeeds without touching the device.
            if ((taskDataProvider.FittingType != FittingType.UpdateFirmware) &&
                deviceModel.LastKnownProtocolCommandStateProvider.DefaultVolumeLevel.HasValue)
            {
                // The command is built rather than executed directly so that it runs through the
                // command processor, which receives the cancellation token; the flags apply it to
                // the device on the left channel.
                var volumeCommand = protocol.Services.Programming.Device.UserInterface.ExecFeatureV2.CreateCommand(
                    UiExecFeatureV2Flags.ApplyDevice | UiExecFeatureV2Flags.ChannelLeft,
                    FeatureIds.SystemSetVolume,
                    (byte)deviceModel.LastKnownProtocolCommandStateProvider.DefaultVolumeLevel.Value);

                await piccoloCommandProcessor.ExecuteCommandAsync(volumeCommand, cancellationToken).ConfigureAwait(false);
            }
        }
    }
}
