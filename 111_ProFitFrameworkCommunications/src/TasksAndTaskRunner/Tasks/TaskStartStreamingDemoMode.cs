/*
 * Reads the current mic and three stream mute levels from the device for Side while switching it
 * into streaming demo mode, and returns those four levels. ExecuteTaskImplAsync builds an RF
 * control-flags command, four get commands and, when requested, a start-stream command whose
 * variant byte depends on the firmware version, then sends them all in one batch. The returned
 * tuple holds the same four byte values, in the same order, that TaskSetStreamingMuteState and
 * TaskStopStreamingDemoMode take.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using System.Threading;
using System.Threading.Tasks;

namespace ProFit.Framework.Communications.TasksAndTaskRunner.Tasks
{
    public class TaskStartStreamingDemoMode : CommunicationsTask<(byte desiredMicVolume, byte desiredAshaStreamVolume, byte desiredLeaStreamVolume, byte desiredLeAudioStreamVolume)>
    {
        /// <summary>
        /// When this is false, no firmware version is read and the start-stream slot of the batch
        /// stays null.
        /// </summary>
        private readonly bool _needToSendStartStreamCommand;

        public TaskStartStreamingDemoMode(Side side, bool needToSendStartStreamCommand) : base(side)
        {
            _needToSendStartStreamCommand = needToSendStartStreamCommand;
        }

        public override bool IsWriteTask => true;

        protected override async Task<(byte desiredMicVolume, byte desiredAshaStreamVolume, byte desiredLeaStreamVolume, byte desiredLeAudioStreamVolume)> ExecuteTaskImplAsync(
            ICommunicationsTaskDataProvider taskDataProvider, CancellationToken cancellationToken = default)
        {
            var protocol = taskDataProvider.GetPiccoloProtocol(Side);

            IProgrammingService progServ = protocol.Services.Programming;

            IPiccoloCommandProcessor commandProcessor =
                        protocol.GetComponent<IPiccoloCommandProcessor>();

            // Clears WriteTxMutesAndClips with setBitsToOne false; TaskStopStreamingDemoMode sets
            // the same flag again. If the device does not support SetControlFlagsV2a, this slot is
            // null.
            IPiccoloCommand<INullResponse> setRfControlFlagsCommand = progServ.Device.RF.SetControlFlagsV2a.IsSupported ? progServ.Device.RF.SetControlFlagsV2a.CreateCommand(setBitsToOne: false, RfSetControlFlagsV2aControlFlags.WriteTxMutesAndClips) : null;

            // Get mic and stream mute states
            IPiccoloCommand<IUiGetMicrophoneVolumeStateV1Response> getMicMuteCommand = progServ.Device.UserInterface.GetMicrophoneVolumeStateV1.CreateCommand();
            IPiccoloCommand<IUiGetAshaStreamingVolumeStateV1Response> getAshaStreamMuteCommand = progServ.Device.UserInterface.GetAshaStreamingVolumeStateV1.CreateCommand();
            IPiccoloCommand<IUiGetLeaStreamingVolumeStateV1Response> getLeaStreamMuteCommand = progServ.Device.UserInterface.GetLeaStreamingVolumeStateV1.CreateCommand();
            IPiccoloCommand<IUiGetLeAudioStreamingVolumeStateV1Response> getLeAudioStreamMuteCommand = progServ.Device.UserInterface.GetLeAudioStreamingVolumeStateV1.CreateCommand();

            IPiccoloCommand<IUiExecFeatureV2Response> execFeatureStartStreaming = null;

            if (_needToSendStartStreamCommand)
            {
                // Piccolo2P firmware 10.0.0.23.123 or prior, or firmware 10.1.0.1.0 or later but prior to 10.1.0.7.0, uses variant 0x00; all others use 0xFF.
                PRINOZO.Common.Definition.FirmwareStructures.FirmwareVersion firmwareVersion = await progServ.Device.GetFirmwareVersionV1.GetFirmwareVersionAsync(false).ConfigureAwait(false);
                // The first clause needs both the Mozart platform and a version at or below
                // 10.0.0.23.123. The second is a half-open range that applies on any platform. For
                // example, 10.1.0.5.0 gives 0x00, while 10.1.0.7.0, or 10.0.0.24.0 on Mozart,
                // gives 0xFF.
                byte variant = (
                                (firmwareVersion.FirmwarePlatform == PRINOZO.Common.Definition.FirmwareStructures.FirmwarePlatform.Mozart) &&
                                (firmwareVersion.CompareTo(PRINOZO.Common.Definition.FirmwareStructures.FirmwareVersion.Parse("10.0.0.23.123")) <= 0)
                               )
                               ||
                               (
                                (firmwareVersion.CompareTo(PRINOZO.Common.Definition.FirmwareStructures.FirmwareVersion.Parse("10.1.0.1.0")) >= 0) &&
                                (firmwareVersion.CompareTo(PRINOZO.Common.Definition.FirmwareStructures.FirmwareVersion.Parse("10.1.0.7.0")) < 0)
                               )
                                    ? (byte)0x00 : (byte)0xFF;

                // Unlike the mute commands, this command uses OptionalChecksrEnabling rather than
                // AlwaysSchedule, and its parameter is the variant chosen above.
                execFeatureStartStreaming = progServ.Device.UserInterface.ExecFeatureV2.CreateCommand
                    (
                    UiExecFeatureV2Flags.OptionalChecksrEnabling,
                    FeatureIds.LA_BIX_Start,
                    variant
                    );
            }

            var result = await
                commandProcessor.ExecuteOptionalCommandsAsync(
                    setRfControlFlagsCommand,
                    getMicMuteCommand,
                    getAshaStreamMuteCommand,
                    getLeaStreamMuteCommand,
                    getLeAudioStreamMuteCommand,
                    execFeatureStartStreaming, cancellationToken)
                            .ConfigureAwait(false);

            // Only Items 2 to 5, the four get-command responses, are read. The RF-flags and
            // start-stream responses are discarded.
            return (result.Item2.Value.Level, result.Item3.Value.Level, result.Item4.Value.Level, result.Item5.Value.Level);
        }
    }
}
