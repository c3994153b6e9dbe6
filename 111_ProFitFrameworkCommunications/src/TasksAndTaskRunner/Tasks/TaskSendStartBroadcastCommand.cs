/*
 * Starts field-test streaming on one side's device by running a feature command, choosing the
 * command's final byte argument from the firmware version read from the device just before.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using ProFit.Framework.Preferences.UserPreferences;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;

namespace ProFit.Framework.Communications.TasksAndTaskRunner.Tasks
{
    public class TaskSendStartBroadcastCommand : CommunicationsTask
    {
        public TaskSendStartBroadcastCommand(Side side) : base(side)
        {
        }

        public override bool IsWriteTask => true;

        protected override async Task ExecuteTaskImplAsync(ICommunicationsTaskDataProvider taskDataProvider, CancellationToken cancellationToken)
        {
            var piccoloProtocol = taskDataProvider.GetPiccoloProtocol(Side);

            var firmwareVersion = await piccoloProtocol.Services.Programming.Device.GetFirmwareVersionV1.GetFirmwareVersionAsync().ConfigureAwait(false);

            // The argument is 0 when the firmware is on the platform named in the first clause at
            // or below 10.0.0.23.123, or on any platform from 10.1.0.1.0 up to but not including
            // 10.1.0.7.0; otherwise it is byte.MaxValue. For example, 10.1.0.6.0 gives 0 and
            // 10.1.0.7.0 gives 255.
            var doNotBeep = (firmwareVersion.FirmwarePlatform == FirmwarePlatform.Mozart && firmwareVersion.CompareTo(FirmwareVersion.Parse("10.0.0.23.123")) <= 0) ||
                           (firmwareVersion.CompareTo(FirmwareVersion.Parse("10.1.0.1.0")) >= 0 && firmwareVersion.CompareTo(FirmwareVersion.Parse("10.1.0.7.0")) < 0)
                ? (byte)0
                : byte.MaxValue;

            await piccoloProtocol.Services.Programming.Device.UserInterface.ExecFeatureV2.ExecFeatureAsync(
                    UiExecFeatureV2Flags.ApplyDevice,
                    FeatureIds.FieldTestStartStreaming,
                    doNotBeep)
                .ConfigureAwait(false);
        }
    }
}
