/*
 * Sends four mute-feature commands to the device on Side in one batch and fails if any of them
 * reports an error. The constructor stores one byte per feature. ExecuteTaskImplAsync builds an
 * ExecFeatureV2 command for each byte, hands all four to the command processor in one call, then
 * checks the responses in the order Asha, LEA, LE Audio, mic. When the protocol for Side is not an
 * IPiccoloProtocol, the task returns without sending anything.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ProFit.Framework.Communications.TasksAndTaskRunner.Tasks
{
    public class TaskSetStreamingMuteState : CommunicationsTask
    {
        /// <summary>
        /// The four bytes are stored as given, and each becomes the parameter of exactly one
        /// ExecFeatureV2 command: mic goes to MICMUTE, Asha to ASHALIGHTPLAINMICMUTE, LEA to
        /// LEALIGHTPLAINMICMUTE and LE Audio to LEAUDIOLIGHTPLAINMICMUTE.
        /// </summary>
        private readonly byte _desiredMicVolume;
        private readonly byte _desiredAshaStreamVolume;
        private readonly byte _desiredLeaStreamVolume;
        private readonly byte _desiredLeAudioStreamVolume;

        public TaskSetStreamingMuteState(Side side, byte desiredMicVolume, byte desiredAshaStreamVolume, byte desiredLeaStreamVolume, byte desiredLeAudioStreamVolume) : base(side)
        {
            _desiredMicVolume = desiredMicVolume;
            _desiredAshaStreamVolume = desiredAshaStreamVolume;
            _desiredLeaStreamVolume = desiredLeaStreamVolume;
            _desiredLeAudioStreamVolume = desiredLeAudioStreamVolume;
        }

        public override bool IsWriteTask => true;

        protected override async Task ExecuteTaskImplAsync(ICommunicationsTaskDataProvider taskDataProvider, CancellationToken cancellationToken)
        {
            if (taskDataProvider.GetProtocol(Side) is IPiccoloProtocol piccoloProtocol)
            {
                IPiccoloCommandProcessor commandProcessor =
                    piccoloProtocol.GetComponent<IPiccoloCommandProcessor>();

                var progSvc = piccoloProtocol.Services.Programming;

                // All four commands use AlwaysSchedule and differ only in feature id and
                // parameter. They are only built here; nothing reaches the device until the batch
                // call below.
                IPiccoloCommand<IUiExecFeatureV2Response> execFeatureAsha = progSvc.Device.UserInterface.ExecFeatureV2.CreateCommand
                    (
                    UiExecFeatureV2Flags.AlwaysSchedule,
                    FeatureIds.ASHALIGHTPLAINMICMUTE,
                    _desiredAshaStreamVolume
                    );

                IPiccoloCommand<IUiExecFeatureV2Response> execFeatureLEA = progSvc.Device.UserInterface.ExecFeatureV2.CreateCommand
                    (
                    UiExecFeatureV2Flags.AlwaysSchedule,
                    FeatureIds.LEALIGHTPLAINMICMUTE,
                    _desiredLeaStreamVolume
                    );

                IPiccoloCommand<IUiExecFeatureV2Response> execFeatureLEAudio = progSvc.Device.UserInterface.ExecFeatureV2.CreateCommand
                    (
                    UiExecFeatureV2Flags.AlwaysSchedule,
                    FeatureIds.LEAUDIOLIGHTPLAINMICMUTE,
                    _desiredLeAudioStreamVolume
                    );

                IPiccoloCommand<IUiExecFeatureV2Response> execFeatureMic = progSvc.Device.UserInterface.ExecFeatureV2.CreateCommand
                    (
                    UiExecFeatureV2Flags.AlwaysSchedule,
                    FeatureIds.MICMUTE,
                    _desiredMicVolume
                    );

                // The four commands go out in one call, so a failing response is seen only after
                // all of them have been sent. Item1 to Item4 are read as the responses to Asha,
                // LEA, LE Audio and mic, which is the argument order.
                var result = await
                        commandProcessor.ExecuteOptionalCommandsAsync(execFeatureAsha, execFeatureLEA, execFeatureLEAudio, execFeatureMic, cancellationToken).ConfigureAwait(false);

                // The checks run in sequence and the first code other than NoError throws, so once
                // an earlier check has thrown, a later failure is never reported.
                CheckExecFeatureResult(result.Item1.Value, "Asha");
                CheckExecFeatureResult(result.Item2.Value, "LEA");
                CheckExecFeatureResult(result.Item3.Value, "LE Audio");
                CheckExecFeatureResult(result.Item4.Value, "mic");
            }
        }

        /// <summary>
        /// Throws a plain Exception naming the feature and the return code, for example "Could not
        /// set LEA volume " followed by the code. A NoError response returns with no effect.
        /// </summary>
        private static void CheckExecFeatureResult(IUiExecFeatureV2Response result, string volumeType)
        {
            if (result.ReturnCode != UiErrorCodes.NoError)
            {
                throw new Exception("Could not set " + volumeType + " volume " + result.ReturnCode);
            }
        }
    }
}
