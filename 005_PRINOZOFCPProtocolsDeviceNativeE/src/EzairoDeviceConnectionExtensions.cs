namespace PRINOZO.FCP.Protocols.DeviceNative.Ezairo
{
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.FCP.Programmers;

    public static class EzairoDeviceConnectionExtensions
    {
        /// <summary>
        /// Sends a command and reads the status the chip answers it with, as one task on the device queue.
        /// </summary>
        public static EzairoStatus SendEzairoCommandAndUpdateStatus(this IEzairoDeviceConnection connection, byte[] command, ITaskQueue deviceQueue)
        {
            return deviceQueue.RunTaskAsync(() =>
            {
                connection.Send(command);
                return connection.ReceiveEzairoStatus();
            }).AwaitSynchronously();
        }
    }
}
