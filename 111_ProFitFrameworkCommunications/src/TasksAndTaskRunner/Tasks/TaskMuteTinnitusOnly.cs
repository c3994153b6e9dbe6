/*
 * Mutes or unmutes the tinnitus stimulus by executing and storing a device user-interface feature.
 * The base task is set up with the MuteTinnitusV1 feature and a byte argument of 1 for mute or 0
 * for unmute. The override either lets the base send that, or, when unmuting with a known default
 * tinnitus level, sends a SetTinnitusLevelV1 feature with that level instead.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.TeldeLia.DataAccess;

namespace ProFit.Framework.Communications.TasksAndTaskRunner.Tasks
{
    public class TaskMuteTinnitusOnly : TaskExecDeviceUIFeatureCommand
    {
        /// <summary>
        /// Used only to choose the branch and for logging; the base already holds the encoded byte.
        /// </summary>
        private readonly bool _mute;

        public TaskMuteTinnitusOnly(Side side, bool mute)
            : base(side, FeatureIds.MuteTinnitusV1, UiExecFeatureV2Flags.Execute | UiExecFeatureV2Flags.Store, Convert.ToByte(mute ? 1 : 0))
        {
            _mute = mute;
        }

        protected override async Task ExecuteTaskImplAsync(ICommunicationsTaskDataProvider taskDataProvider, CancellationToken cancellationToken)
        {
            Logger.Common().Info("ProFit Task", FormattableString.Invariant($"Set Tinnitus Stimulus Mute ({_mute}) for {Side}."));

            IDeviceModel deviceModel = taskDataProvider.GetDeviceModel(Side);

            // Unmuting with a stored default level restores that level instead of sending the
            // unmute feature. For example, a default level of 12 is sent as the byte 12, and the
            // early return skips the base command.
            if (!_mute && deviceModel.LastKnownProtocolCommandStateProvider.DefaultTinnitusLevel.HasValue)
            {
                IPiccoloProtocol protocol = taskDataProvider.GetPiccoloProtocol(Side);
                IPiccoloCommandProcessor commandProcessor = protocol.GetComponent<IPiccoloCommandProcessor>();

                IPiccoloCommand<IUiExecFeatureV2Response> command = protocol.Services.Programming.Device.UserInterface.ExecFeatureV2.CreateCommand(UiExecFeatureV2Flags.Execute | UiExecFeatureV2Flags.Store, FeatureIds.SetTinnitusLevelV1, (byte)(deviceModel.LastKnownProtocolCommandStateProvider.DefaultTinnitusLevel.Value));

                await commandProcessor.ExecuteCommandAsync(command, cancellationToken).ConfigureAwait(false);

                return;
            }

            await base.ExecuteTaskImplAsync(taskDataProvider, cancellationToken).ConfigureAwait(false);
        }
    }
}
