/*
 * Wraps a wired device connection so each outgoing packet carries a checksum after its 3-byte
 * header and another after its payload, and each incoming read is checked against its trailing
 * 2-byte checksum. On a mismatch, or when the device sends a negative acknowledgment, it either
 * sends a retry request or resends the last request. It then reads the device's reply header and,
 * for payload reads, polls while the device reports busy before reading the announced payload. A
 * checksum-error counter is kept in step with the device through the parity the device reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Protocols.Piccolo.Factories;

using Nito.AsyncEx;

namespace PRINOZO.FCP.Protocols.Piccolo
{
    public class ChecksumProtectedDeviceConnection : IChecksumProtectedDeviceConnection
    {
        private readonly ICategorizedLogger _logger;
        private readonly IDelayService _delayService;
        private readonly TimeSpan _deviceBusyTimeout;
        private readonly ICurrentTimeAccess _timeAccess;
        private readonly TimeSpan? _pollDelayTime;
        private readonly IChecksumGenerator _checksumGenerator;

        /// <summary>
        /// The device connection which handles low-level communication with the device.
        /// </summary>
        private readonly IWiredDeviceConnection _wrappedConnection;

        [SubMembersNeedDependencies]
        private readonly IRetryRequestPacketFactory _retryRequestFactory;

        /// <summary>
        /// Counts the checksum errors the host has handled. Each retry request carries this count,
        /// and its parity is compared with the device's error-sequence flag in a negative
        /// acknowledgment.
        /// </summary>
        private int _crcErrorCount;

        /// <summary>
        /// Holds the request bytes as given to SendAsync, before checksums are added, so a resend
        /// rebuilds them. Retry requests go straight to the wrapped connection and do not replace
        /// this value.
        /// </summary>
        private IReadOnlyList<byte> _lastRequestPacket;

        /// <summary>
        /// Serializes the public header-aware ReceiveAsync. The nested reads made during recovery
        /// and busy polling use the private overload, so they run inside the lock already held
        /// instead of taking it again.
        /// </summary>
        private readonly AsyncLock _recieveAsyncLock = new AsyncLock();

        /// <summary>
        /// Optional services fall back to shared defaults and the busy timeout falls back to 10
        /// seconds. A null poll delay is passed to the polling service unchanged.
        /// </summary>
        public ChecksumProtectedDeviceConnection(Logger logger, IWiredDeviceConnection wrappedConnection, IRetryRequestPacketFactory retryRequestFactory, IDelayService delayService = null, ICurrentTimeAccess timeAccess = null, IChecksumGenerator checksumGenerator = null, TimeSpan? deviceBusyTimeout = null, TimeSpan? pollDelayTimeInMilliseconds = null)
        {
            this._wrappedConnection = wrappedConnection.ThrowIfNull(nameof(wrappedConnection));
            this._retryRequestFactory = retryRequestFactory.ThrowIfNull(nameof(retryRequestFactory));
            this._logger = logger.ThrowIfNull(nameof(logger))
                                 .BindCategory(typeof(ChecksumProtectedDeviceConnection));
            this._delayService = delayService ?? DelayService.Common;
            this._timeAccess = timeAccess ?? CurrentTimeAccess.Common;
            this._deviceBusyTimeout = deviceBusyTimeout ?? TimeSpan.FromSeconds(10);
            this._checksumGenerator = checksumGenerator ?? ChecksumGenerator.Common;
            this._pollDelayTime = pollDelayTimeInMilliseconds;
        }

        public Side Side
        {
            get { return this._wrappedConnection.Side; }
        }

        public bool IsWireless
        {
            get { return this._wrappedConnection.IsWireless; }
        }

        public DeviceAddress DeviceAddress
        {
            get { return this._wrappedConnection.DeviceAddress; }
        }

        public uint MaximumMessageLengthBytes
        {
            get { return this._wrappedConnection.MaximumMessageLengthBytes; }
        }

        public DateTimeOffset ConnectionStartTime
        {
            get { return this._wrappedConnection.ConnectionStartTime; }
        }

        public IHasSerialNumber ProgrammerId
        {
            get { return this._wrappedConnection.ProgrammerId; }
        }

        public bool IsConnected()
        {
            return this.IsConnectedAsync().AwaitSynchronously();
        }

        public Task<bool> IsConnectedAsync()
        {
            return this._wrappedConnection.IsConnectedAsync();
        }

        public void Send(System.Collections.Generic.IEnumerable<byte> buffer, int? i2CAddress = null)
        {
            this.SendAsync(buffer, i2CAddress).AwaitSynchronously();
        }

        public Task SendAsync(System.Collections.Generic.IEnumerable<byte> buffer, int? i2CAddress = null)
        {
            this._lastRequestPacket = buffer.AsList();
            byte[] buffer2 = this.AddChecksumBytesToPacket(this._lastRequestPacket);

            return this._wrappedConnection.SendAsync(buffer2, i2CAddress);
        }

        public byte[] Receive(int byteCount, int? i2CAddress = null)
        {
            return this.ReceiveAsync(byteCount, i2CAddress).AwaitSynchronously();
        }

        public Task<byte[]> ReceiveAsync(int byteCount, int? i2CAddress = null, bool allowLogging = true, CancellationToken cancellationToken = default(CancellationToken))
        {
            return this.ReceiveAsync(byteCount, false, i2CAddress, allowLogging, cancellationToken);
        }

        /// <summary>
        /// Holds the receive lock for the whole exchange, including any retry request, resend and
        /// busy polling done while recovering.
        /// </summary>
        public async Task<byte[]> ReceiveAsync(int byteCount, bool isHeaderRead, int? i2CAddress = null, bool allowLogging = true, CancellationToken cancellationToken = default(CancellationToken))
        {
            using (await this._recieveAsyncLock.LockAsync(cancellationToken).ConfigureAwait(false))
            {
                return await this.ReceiveAsync(byteCount, isHeaderRead, false, i2CAddress, allowLogging, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Builds the wire frame: 3 header bytes, a 2-byte header checksum high byte first, then
        /// the payload, then a 2-byte payload checksum only when there is a payload. Example: a
        /// 7-byte packet gives 3 + 2 + 4 + 2 = 11 bytes, and a 3-byte packet gives 5.
        /// </summary>
        private byte[] AddChecksumBytesToPacket(IReadOnlyList<byte> packet)
        {
            int payloadLength = packet.Count - 3;

            int totalLength = 3 + 2;
            if (payloadLength > 0)
            {
                totalLength += payloadLength + 2;
            }

            byte[] bufferWithChecksum = new byte[totalLength];

            for (int i = 0; i < 3; i++)
            {
                bufferWithChecksum[i] = packet[i];
            }

            ushort headerChecksum = (ushort)this._checksumGenerator.GenerateChecksum(packet.Take(3));
            bufferWithChecksum[3] = headerChecksum.HighByte();
            bufferWithChecksum[4] = headerChecksum.LowByte();

            for (int i = 0; i < payloadLength; i++)
            {
                bufferWithChecksum[5 + i] = packet[3 + i];
            }

            if (payloadLength > 0)
            {
                ushort packetChecksum =
                    (ushort)this._checksumGenerator.GenerateChecksum(packet.Skip(3));

                bufferWithChecksum[bufferWithChecksum.Length - 2] = packetChecksum.HighByte();
                bufferWithChecksum[bufferWithChecksum.Length - 1] = packetChecksum.LowByte();
            }

            return bufferWithChecksum;
        }

        private async Task<byte[]> ReceiveAsync(int byteCount, bool isHeaderRead, bool inErrorRecovery, int? i2CAddress, bool allowLogging = true, CancellationToken cancellationToken = default(CancellationToken))
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Every frame from the device ends in a 2-byte checksum, so two bytes more than the
            // caller wants are read; a 3-byte header read asks for 5.
            int readByteCount = byteCount + 2;

            byte[] messageBytes =
            await
            this._wrappedConnection.ReceiveAsync(
                readByteCount,
                i2CAddress,
                allowLogging,
                cancellationToken).ConfigureAwait(false);

            // The checksum covers everything before the last two bytes, so even a short read is
            // checked against its own trailing bytes.
            byte[] payload = messageBytes.Take(messageBytes.Length - 2).AsArray();
            ushort expectedChecksum = messageBytes.GetUInt16(payload.Length, true);

            ushort actualChecksum = (ushort)this._checksumGenerator.GenerateChecksum(payload);

            if (expectedChecksum != actualChecksum)
            {
                return await this.SendReceiveRetryRequest(isHeaderRead, i2CAddress, cancellationToken).ConfigureAwait(false);
            }

            const int headerByteCount = 3;

            // A 3-byte body is parsed as a header when a header was asked for, during recovery, or
            // when the read came back short. This lets the code understand a device that answers a
            // payload read with only a header.
            if (payload.Length == headerByteCount && (isHeaderRead || inErrorRecovery || messageBytes.Length != readByteCount))
            {
                PacketHeader header = PacketHeader.Create(payload);

                if (header.Service == PiccoloServiceType.NegativeAcknowledgment)
                {
                    // Compares the host's and the device's error parity. Example: the count is 0
                    // (even) but the device flags odd, so the device has seen an error the host
                    // has not; the last request is resent and the count becomes 1. If the parities
                    // agree, a new retry request is sent instead.
                    if (this._crcErrorCount % 2 == 1 != header.ErrorSequenceNumberIsOdd)
                    {
                        // The device says that we got a packet while the host says that it hasn't.
                        if (this._lastRequestPacket != null && this._lastRequestPacket.Count >= 3)
                        {
                            this._logger.Debug(
                                "Inconsistency between Software's CRC error and the device's. Retransmitting the last packet.");
                            this._crcErrorCount += 1;

                            cancellationToken.ThrowIfCancellationRequested();
                            await this._wrappedConnection.SendAsync(this.AddChecksumBytesToPacket(this._lastRequestPacket), i2CAddress).ConfigureAwait(false);
                            cancellationToken.ThrowIfCancellationRequested();
                            byteCount = headerByteCount;
                            return await this.ReceiveAsync(byteCount, isHeaderRead, true, i2CAddress, allowLogging, cancellationToken).ConfigureAwait(false);
                        }

                        // Reached when there is no stored request of at least header size to
                        // resend, for example before any SendAsync call.
                        throw new InvalidOperationException("Retry request received from device when last sent packet is null or invalid size.");
                    }

                    return await this.SendReceiveRetryRequest(isHeaderRead, i2CAddress, cancellationToken).ConfigureAwait(false);
                }

                // After a retry or resend during a payload read, the reply header is handled here.
                // The device is polled while it reports busy, then the payload it announces is
                // read and returned to the original caller.
                if (inErrorRecovery && !isHeaderRead)
                {
                    if (header.Service == PiccoloServiceType.AcknowledgmentBusy)
                    {
                        Func<Task<byte[]>> readFunction = () => this.ReceiveAsync(headerByteCount, true, false, i2CAddress, allowLogging, cancellationToken);

                        // Each poll reads a fresh header through the private overload without the
                        // recovery flag. If the last header returned is still busy, a
                        // TimeoutException follows.
                        header = await PollingService.PollConnectionAsync(readFunction, this._delayService, this._timeAccess, this._deviceBusyTimeout, pollDelayTime: this._pollDelayTime, i2CAddress: i2CAddress, cancellationToken: cancellationToken).ConfigureAwait(false);

                        if (header.Service == PiccoloServiceType.AcknowledgmentBusy)
                        {
                            throw new TimeoutException(
                                FormattableString.Invariant(
                                    $"Aid has been busy for longer than the expected amount of time, {this._deviceBusyTimeout.TotalSeconds} second(s)."));
                        }
                    }

                    cancellationToken.ThrowIfCancellationRequested();
                    // The size comes from the device's header rather than the original byteCount,
                    // so the result can differ in length from what the caller asked for.
                    return await this.ReceiveAsync(header.PayloadSize, false, false, i2CAddress, allowLogging, cancellationToken).ConfigureAwait(false);
                }
            }

            // A short read still ends up here when its header is neither a negative acknowledgment
            // nor part of recovery.
            if (messageBytes.Length != readByteCount)
            {
                // We received a header with a valid checksum but we didn't actually receive the number of bytes which were expected.
                throw new System.IO.IOException(FormattableString.Invariant($"Read {readByteCount} bytes from the device but only received {messageBytes.Length}."));
            }

            return payload;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this._wrappedConnection.Dispose();
            }
        }

        /// <summary>
        /// Increments the error count and sends a retry request built from that count, with
        /// checksums added. It then reads the device's 3-byte reply header in recovery mode.
        /// isHeaderRead is passed through, so a header read still gets a header back.
        /// </summary>
        private async Task<byte[]> SendReceiveRetryRequest(bool isHeaderRead, int? i2CAddress, CancellationToken cancellationToken = default(CancellationToken))
        {
            this._logger.Debug("CRC error encountered. Sending retry request...");

            Interlocked.Increment(ref this._crcErrorCount);
            Packet retryRequestPacket =
                this._retryRequestFactory.CreateRetryRequestPacket(this._crcErrorCount);

            cancellationToken.ThrowIfCancellationRequested();
            await this._wrappedConnection.SendAsync(this.AddChecksumBytesToPacket(retryRequestPacket), i2CAddress).ConfigureAwait(false);
            cancellationToken.ThrowIfCancellationRequested();
            return await this.ReceiveAsync(3, isHeaderRead, true, i2CAddress, true, cancellationToken).ConfigureAwait(false);
        }

        public Task<bool> IsZenrovioAidAsync()
        {
            return this._wrappedConnection.IsZenrovioAidAsync();
        }
    }
}
