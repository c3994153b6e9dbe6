/*
 * Takes the device for Side out of streaming demo mode and optionally restores mute levels, all in
 * one batch of commands. ExecuteTaskImplAsync builds an RF control-flags command, a stop command
 * carrying the preset index and up to four mute commands, then sends them together without
 * inspecting any response. It mirrors TaskStartStreamingDemoMode, whose returned tuple has the
 * shape of the four volume arguments taken here.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ProFit.Framework.Communications.TasksAndTaskRunner.Tasks
{
    public class TaskStopStreamingDemoMode : CommunicationsTask
    {
        /// <summary>
        /// A null volume leaves its mute command out: the matching slot in the batch is passed as
        /// null instead of a command.
        /// </summary>
        private readonly byte? _desiredMicVolume;
        private readonly byte? _desiredAshaStreamVolume;
        private readonly byte? _desiredLeaStreamVolume;
        private readonly byte? _desiredLeAudioStreamVolume;
        /// <summary>
        /// This value is cast to byte to become the stop command's parameter, so it must lie
        /// between 0 and 255 to reach the device unchanged.
        /// </summary>
        private readonly int _presetIndex;

        public TaskStopStreamingDemoMode(Side side, byte? desiredMicVolume, byte? desiredAshaStreamVolume, byte? desiredLeaStreamVolume, byte? desiredLeAudioStreamVolume, int presetIndex) : base(side)
        {
            _desiredMicVolume = desiredMicVolume;
            _desiredAshaStreamVolume = desiredAshaStreamVolume;
            _desiredLeaStreamVolume = desiredLeaStreamVolume;
            _desiredLeAudioStreamVolume = desiredLeAudioStreamVolume;
            _presetIndex = presetIndex;
        }

        public override bool IsWriteTask => true;

        protected override async Task ExecuteTaskImplAsync(ICommunicationsTaskDataProvider taskDataProvider, CancellationToken cancellationToken)
        {

            var protocol = taskDataProvider.GetPiccoloProtocol(Side);

            IProgrammingService progServ = protocol.Services.Programming;

            IPiccoloCommandProcessor commandProcessor =
                                    protocol.GetComponent<IPiccoloCommandProcessor>();

            // Sets WriteTxMutesAndClips back to one, reversing the clear done when demo mode
            // starts. The slot is null when SetControlFlagsV2a is not supported.
            IPiccoloCommand<INullResponse> setRfControlFlagsCommand = progServ.Device.RF.SetControlFlagsV2a.IsSupported ? progServ.Device.RF.SetControlFlagsV2a.CreateCommand(setBitsToOne: true, RfSetControlFlagsV2aControlFlags.WriteTxMutesAndClips) : null;

            IDeviceSubService deviceSubService = protocol.Services.Programming.Device;

            // The stop command is sent whatever the volume arguments are, with the flags
            // GenerateTfi, TfiPersistent and OptionalChecksrEnabling combined.
            IPiccoloCommand<IUiExecFeatureV2Response> execFeatureStop = deviceSubService.UserInterface.ExecFeatureV2.CreateCommand
                (
                UiExecFeatureV2Flags.GenerateTfi | UiExecFeatureV2Flags.TfiPersistent | UiExecFeatureV2Flags.OptionalChecksrEnabling,
                FeatureIds.LA_BIX_Stop,
                (byte)_presetIndex
                );

            IPiccoloCommand<IUiExecFeatureV2Response> execFeatureAsha = !_desiredAshaStreamVolume.HasValue ? null : deviceSubService.UserInterface.ExecFeatureV2.CreateCommand
                (
                UiExecFeatureV2Flags.AlwaysSchedule,
                FeatureIds.ASHALIGHTPLAINMICMUTE,
                _desiredAshaStreamVolume.Value
                );

            IPiccoloCommand<IUiExecFeatureV2Response> execFeatureLEA = !_desiredLeaStreamVolume.HasValue ? null : deviceSubService.UserInterface.ExecFeatureV2.CreateCommand
                (
                UiExecFeatureV2Flags.AlwaysSchedule,
                FeatureIds.LEALIGHTPLAINMICMUTE,
                _desiredLeaStreamVolume.Value
                );

            IPiccoloCommand<IUiExecFeatureV2Response> execFeatureLEAudio = !_desiredLeAudioStreamVolume.HasValue ? null : deviceSubService.UserInterface.ExecFeatureV2.CreateCommand
                (
                UiExecFeatureV2Flags.AlwaysSchedule,
                FeatureIds.LEAUDIOLIGHTPLAINMICMUTE,
                _desiredLeAudioStreamVolume.Value
                );

            IPiccoloCommand<IUiExecFeatureV2Response> execFeatureMic = !_desiredMicVolume.HasValue ? null : deviceSubService.UserInterface.ExecFeatureV2.CreateCommand
                (
                UiExecFeatureV2Flags.AlwaysSchedule,
                FeatureIds.MICMUTE,
                _desiredMicVolume.Value
                );

            // Commands go in the order flags, stop, Asha, LEA, LE Audio, mic. Unlike
            // TaskSetStreamingMuteState, this task does not check the return codes, so a rejected
            // mute command raises no error here.
            await commandProcessor.ExecuteOptionalCommandsAsync(setRfControlFlagsCommand, execFeatureStop, execFeatureAsha, execFeatureLEA, execFeatureLEAudio, execFeatureMic, cancellationToken).ConfigureAwait(false);
        }
    }
}
