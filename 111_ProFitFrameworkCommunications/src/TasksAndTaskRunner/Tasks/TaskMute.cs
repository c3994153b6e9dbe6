/*
 * Sets or clears the device mute through its firmware mute toggle and reports whether the state
 * actually changed. The task refuses to run only when the device is in live fitting yet not
 * connected. It then reads the mute state, writes the requested one, and reads it again to
 * compare.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Commands;

namespace ProFit.Framework.Communications.TasksAndTaskRunner.Tasks
{
    public class TaskMute : CommunicationsTask<bool>
    {
        private readonly bool _mute;

        public TaskMute(Side side, bool mute)
            : base(side)
        {
            _mute = mute;
        }

        public override bool IsWriteTask => true;

        protected override async Task<bool> ExecuteTaskImplAsync(ICommunicationsTaskDataProvider taskDataProvider, CancellationToken cancellationToken = new CancellationToken())
        {
            IDeviceModel deviceModel = taskDataProvider.GetDeviceModel(Side);
            // Throws only for a live-fitting device that is not connected; a disconnected device
            // outside live fitting goes on.
            if (!deviceModel.InstrumentConnectionStatusProvider.InstrumentConnectionStatus.IsConnected() && deviceModel.IsInLiveFitting)
            {
                throw new Exception("Cannot execute TaskMute on a device that is not live and connected.");
            }

            // A missing FirmwareControl or a missing toggle component leaves the device untouched,
            // and the task returns false.
            IMutedStatusToggle muteStatus = deviceModel.FirmwareControl?.GetComponent<IMutedStatusToggle>();
            if (muteStatus != null)
            {
                Logger.Common().Info("ProFit Task", FormattableString.Invariant($"Set Device Mute for {Side}. Muting: {_mute}"));
                bool previousMuteStatus = await muteStatus.IsMutedAsync().ConfigureAwait(false);

                // Example: requesting mute on an already muted device reads true before and after,
                // so the task returns false even though the write went through.
                await muteStatus.SetMuteStatusAsync(_mute).ConfigureAwait(false);

                // Confirm the Mute status has changed.
                return previousMuteStatus != await muteStatus.IsMutedAsync().ConfigureAwait(false);
            }

            return false;
        }
    }
}
