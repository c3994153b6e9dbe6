/*
 * Reads a packet header repeatedly until one names a service or a busy timeout passes, spacing
 * reads by an optional minimum interval. An I2C NACK counts as a busy device: it may add a delay
 * and is treated as an empty header, so polling continues.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo
{
    public class PollingService
    {
        private static readonly TimeSpan _defaultDeviceBusyTimeout = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Polls the connection to get the response header.
        /// </summary>
        public static async Task<PacketHeader> PollConnectionAsync(Func<Task<byte[]>> readHeaderAsync, IDelayService delayService, ICurrentTimeAccess timeAccess, TimeSpan? deviceBusyTimeout = null, TimeSpan? deviceBusyPollDelay = null, TimeSpan? pollDelayTime = null, int? i2CAddress = null, CancellationToken cancellationToken = new CancellationToken())
        {
            readHeaderAsync.ThrowIfNull(nameof(readHeaderAsync));
            delayService.ThrowIfNull(nameof(delayService));
            timeAccess.ThrowIfNull(nameof(timeAccess));

            // Defaults to ten seconds; the loop stops after the first read that ends once this
            // much time has passed since startTime.
            deviceBusyTimeout = deviceBusyTimeout ?? _defaultDeviceBusyTimeout;

            DateTime startTime;
            DateTime lastPollTime;

            startTime = timeAccess.UtcNow;
            // MinValue makes the first gap huge, so the first read never waits.
            lastPollTime = DateTime.MinValue;

            PacketHeader header;
            do
            {
                TimeSpan timeSinceLastPoll = timeAccess.UtcNow - lastPollTime;

                // Waits only the remainder: with pollDelayTime 50 ms and 20 ms since the last
                // read, it delays 30 ms. Ticks > 0 skips the wait when the clock reads equal to or
                // earlier than the last poll.
                if (pollDelayTime.HasValue && timeSinceLastPoll.Ticks > 0 && timeSinceLastPoll < pollDelayTime)
                {
                    await delayService.DelayAsync(pollDelayTime.Value - timeSinceLastPoll, cancellationToken).ConfigureAwait(false);
                }

                cancellationToken.ThrowIfCancellationRequested();

                try
                {
                    byte[] headerBytes = await readHeaderAsync().ConfigureAwait(false);

                    header = (PacketHeader)headerBytes;
                }
                catch (WiredDeviceI2CNackException)
                {
                    if (deviceBusyPollDelay.HasValue)
                    {
                        await delayService.DelayAsync(deviceBusyPollDelay.Value, cancellationToken).ConfigureAwait(false);
                    }

                    // Service None keeps the loop going, just as a device answering with no
                    // service does.
                    header = new PacketHeader(PiccoloServiceType.None, 0, isIncompleteMultiPacketTransmission: false);
                }

                lastPollTime = timeAccess.UtcNow;
            }
            while (header.Service == PiccoloServiceType.None && startTime + deviceBusyTimeout.Value > timeAccess.UtcNow);

            // May return a header with Service None when the timeout expired; the do-while still
            // makes one read even with a zero timeout.
            return header;
        }
    }
}
