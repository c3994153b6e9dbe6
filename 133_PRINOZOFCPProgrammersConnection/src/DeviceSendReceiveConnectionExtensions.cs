using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Programmers.Connection
{
    /// <summary>Extensions for asynchronous operations on devices</summary>
    public static class DeviceSendReceiveConnectionExtensions
    {
        /// <summary>
        /// Sends and receives data synchronously.
        /// </summary>
        /// <param name="connection">The connection to the device.</param>
        /// <param name="bufferToSend">The list of bytes to write to the device</param>
        /// <param name="byteCountToReceive">The number of bytes to receive.</param>
        /// <returns>List of bytes that were returned in response to the command.</returns>
        public static byte[] SendAndReceive(
            this IDeviceSendReceiveConnection connection,
            IEnumerable<byte> bufferToSend,
            int byteCountToReceive)
        {
            // Blocks the calling thread until both steps complete.
            return connection.SendAndReceiveAsync(bufferToSend, byteCountToReceive).AwaitSynchronously();
        }

        /// <summary>
        /// Sends and receives data asynchronously.
        /// </summary>
        /// <param name="connection">The connection to the device.</param>
        /// <param name="bufferToSend">The list of bytes to write to the device</param>
        /// <param name="byteCountToReceive">The number of bytes to receive.</param>
        /// <returns>Returns a list of bytes that were returned in response to the command.</returns>
        public static async Task<byte[]> SendAndReceiveAsync(
            this IDeviceSendReceiveConnection connection,
            IEnumerable<byte> bufferToSend,
            int byteCountToReceive)
        {
            // The send must complete before the receive starts; nothing here serialises concurrent
            // callers, so two pairs on one connection could interleave.
            await connection.SendAsync(bufferToSend).ConfigureAwait(false);
            return await connection.ReceiveAsync(byteCountToReceive).ConfigureAwait(false);
        }
    }
}
