/*
 * Status reads run as one task on the device queue, where the connection sends the command and
 * updates the status buffer; reading the stored result is a separate call.
 */
namespace PRINOZO.FCP.Protocols.DeviceNative.Ezairo
{
    using System.Threading.Tasks;

    using PRINOZO.Common.ComponentFramework;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.FCP.Programmers;
    using PRINOZO.FCP.Protocols.Commands;

    /// <summary>
    /// Reads the chip's status (command 0x53, two bytes back) into the shared status buffer, and reports the last one read.
    /// </summary>
    public class EzairoStatusCommand : IEzairoStatusCommand, IRefreshStatusCommand
    {
        public static readonly byte[] ReadStatusCommand = { 0x53 };

        [NeedsDependency]
        private readonly ITaskQueue _deviceQueue;

        [NeedsDependency]
        private readonly IEzairoDeviceConnection _connection;

        [NeedsDependency]
        private readonly IStatusBuffer _statusBuffer;

        /// <summary>
        /// Builds a new EzairoStatus from the buffer's current state on each call, without any
        /// device traffic, so it reflects only the latest refresh.
        /// </summary>
        public EzairoStatus GetLastStatus()
        {
            return new EzairoStatus(this._statusBuffer.BufferState);
        }

        public void RefreshStatus()
        {
            // Blocks the calling thread until the queued read has finished.
            this.RefreshStatusAsync().AwaitSynchronously();
        }

        public Task RefreshStatusAsync()
        {
            // The queue both runs this task and is handed to the connection call.
            return this._deviceQueue.RunTaskAsync(() => this._connection.SendEzairoCommandAndUpdateStatus(ReadStatusCommand, this._deviceQueue));
        }
    }
}
