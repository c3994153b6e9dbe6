/*
 * Mutes or unmutes only the microphone of one side's device by calling the Piccolo virtual
 * microphone-mute command. It first applies the same live-fitting connection guard the mute task
 * uses, then logs the requested state.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.TeldeLia.DataAccess;

namespace ProFit.Framework.Communications.TasksAndTaskRunner.Tasks
{
    public class TaskMuteMicrophoneOnly : CommunicationsTask
    {
        /// <summary>
        /// The requested microphone state, exposed read-only so callers can see what the task will
        /// send.
        /// </summary>
        public bool Mute { get; }

        public TaskMuteMicrophoneOnly(Side side, bool mute)
            : base(side)
        {
            Mute = mute;
        }

        public override bool IsWriteTask => true;

        protected override async Task ExecuteTaskImplAsync(ICommunicationsTaskDataProvider taskDataProvider, CancellationToken cancellationToken)
        {
            IDeviceModel deviceModel = taskDataProvider.GetDeviceModel(Side);
            // Throws only when the device is in live fitting and not connected; otherwise the
            // command is sent, even to a disconnected device outside live fitting.
            if (!deviceModel.InstrumentConnectionStatusProvider.InstrumentConnectionStatus.IsConnected() && deviceModel.IsInLiveFitting)
            {
                throw new System.Exception("Cannot execute TaskMuteMicrophoneOnly on a device that is not live and connected.");
            }

            Logger.Common().Info(nameof(TaskMuteMicrophoneOnly), FormattableString.Invariant($"Set Microphone Mute ({Mute}) for {Side}."));
            IPiccoloProtocol protocol = taskDataProvider.GetPiccoloProtocol(Side);
            await protocol.VirtualCommands.SetMicrophoneMuteAsync(Mute).ConfigureAwait(false);
        }
    }
}
