using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Programmers.HiPro.Wrapper;
using Nito.AsyncEx;

namespace PRINOZO.FCP.Programmers.HiPro
{
    /// <summary>
    /// Represents a connection to a device via the HI-PRO programmer.
    /// </summary>
    public class HiProDeviceConnection : HasWiredDeviceConnectionLifetime, IWiredDeviceConnection, IDeviceSendReceiveConnection, IConnectionMaximumMessageLengthTrait
    {
        /// <summary>
        /// The mask for the bit which is set if the HI-PRO detected but did not receive acknowledgement from an Ezairo firmware device.
        /// </summary>
        private const byte GenesisEzairoStatusFlagsI2CErrorMask = (1 << 5);

        /// <summary>
        /// The I2C address used when no address is given.
        /// </summary>
        private const int DefaultI2CAddress = 0x40;

        private readonly ICategorizedLogger _log;

        /// <summary>
        /// Initializes a new instance of the <see cref="HiProDeviceConnection"/> class.
        /// </summary>
        /// <param name="connection">The hi pro programmer connection.</param>
        /// <param name="side">The channel of the programmer these connection methods should be associated with.</param>
        /// <param name="log">Sets the logger instance; if null then a logger will be created as needed.</param>
        internal HiProDeviceConnection(HiProProgrammerConnection connection, Side side, ICategorizedLogger log = null)
            : base(connection, side)
        {
            connection.ThrowIfNull(nameof(connection));

            ConnectionStartTime = DateTimeOffset.UtcNow;
            ProgrammerConnection = connection;
            Side = side;

            _log = log ?? Logger.Common().BindCategory("HiProDeviceConnection");
        }

        /// <summary>
        /// The HI-PRO programmer packet size in bytes.
        /// </summary>
        public uint MaximumMessageLengthBytes { get; } = 1500;

        /// <summary>
        /// The programmer connection
        /// </summary>
        public HiProProgrammerConnection ProgrammerConnection { get; }

        /// <summary>
        /// A lock which synchronizes the start/stop of communications.
        /// </summary>
        private readonly AsyncLock _communicationLock = new AsyncLock();

        #region implementation of IDeviceConnection

        /// <summary>
        /// Returns whether the HI-PRO is connected to an I2C device.
        /// </summary>
        public bool IsConnected()
        {
            // Blocks the caller until the async check finishes, so it must not be called from a
            // context that the awaited work needs to resume on.
            return IsConnectedAsync().AwaitSynchronously();
        }

        /// <summary>
        /// Returns a Task with a result indicating whether the HI-PRO is connected to an I2C device.
        /// </summary>
        public async Task<bool> IsConnectedAsync()
        {
            // A disposed connection reports false rather than throwing, so callers can poll it
            // after teardown.
            if (GetIsDisposed())
            {
                return false;
            }

            // Taken so the attach check never interleaves with a read or write on the same
            // channel.
            using (await _communicationLock.LockAsync().ConfigureAwait(false))
            {
                return await ProgrammerConnection.IsDeviceAttachedAsync(Side).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Gets the start time of the connection.
        /// </summary>
        public DateTimeOffset ConnectionStartTime { get; }

        /// <summary>
        /// Gets which side is connected to this connection
        /// </summary>
        public Side Side { get; }

        /// <summary>
        /// The HI-PRO connection is never wireless.
        /// </summary>
        public bool IsWireless => false;

        /// <summary>
        /// Gets the address of the device being communicated with.
        /// </summary>
        public DeviceAddress DeviceAddress => WiredAddresses.GetWiredAddress(Side);

        #endregion

        #region implementation of IDeviceSendReceiveConnection

        /// <summary>
        /// Sends the specified buffer.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <param name="i2CAddress">An optional I2C address.</param>
        public void Send(IEnumerable<byte> buffer, int? i2CAddress = default)
        {
            SendAsync(buffer, i2CAddress).AwaitSynchronously();
        }

        /// <summary>
        /// Sends the specified buffer.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <param name="i2CAddress">An optional I2C address.</param>
        public async Task SendAsync(IEnumerable<byte> buffer, int? i2CAddress = default)
        {
            using (await _communicationLock.LockAsync().ConfigureAwait(false))
            {
                // Materialized once so the sequence is enumerated a single time before it goes to
                // the wrapper.
                var bufferAsArray = buffer.AsArray();

                var wrapper = ProgrammerConnection.HiPro;

                try
                {
                    // A null address falls back to 0x40. Convert.ToByte throws OverflowException
                    // for values outside 0 to 255, and the general catch below turns that into a
                    // ProgrammerException.
                    await wrapper.WriteAsync(bufferAsArray, Side, 0, 0, Convert.ToByte(i2CAddress.GetValueOrDefault(DefaultI2CAddress))).ConfigureAwait(false);
                }
                catch (HiProException hipEx)
                {
                    throw GetProgrammerException($"{nameof(HiProDeviceConnection)}:{nameof(SendAsync)} - {Side} failed to write data.", hipEx);
                }
                catch (Exception ex)
                {
                    throw new ProgrammerException($"{nameof(HiProDeviceConnection)}:{nameof(SendAsync)} - {Side} failed to write data.", ex);
                }
            }
        }

        /// <summary>
        /// Reads the specified byte count.
        /// </summary>
        /// <param name="byteCount">The byte count to read.</param>
        /// <param name="i2CAddress">An optional I2C address.</param>
        public byte[] Receive(int byteCount, int? i2CAddress = default)
        {
            return ReceiveAsync(byteCount, i2CAddress).AwaitSynchronously();
        }

        /// <summary>
        /// Reads the specified byte count.
        /// </summary>
        /// <param name="byteCount">The byte count to read.</param>
        /// <param name="i2CAddress">An optional I2C address.</param>
        /// <param name="allowLogging">If set to <c>true</c> logging is allowed.</param>
        /// <param name="cancellationToken">An optional cancellation token.</param>
        public async Task<byte[]> ReceiveAsync(int byteCount, int? i2CAddress = default, bool allowLogging = true, CancellationToken cancellationToken = default)
        {
            using (await _communicationLock.LockAsync(cancellationToken).ConfigureAwait(false))
            {
                // Stays empty only if the read throws, and in that case the method rethrows, so an
                // empty array is never returned from a failure.
                var returnByte = Array.Empty<byte>();
                var wrapper = ProgrammerConnection.HiPro;

                try
                {
                    returnByte = await wrapper.ReadAsync(byteCount, Side, Convert.ToByte(i2CAddress.GetValueOrDefault(DefaultI2CAddress)), allowLogging).ConfigureAwait(false);
                }
                catch (HiProException hipEx)
                {
                    throw GetProgrammerException($"{nameof(HiProDeviceConnection)}:{nameof(ReceiveAsync)} - {Side} failed to read data.", hipEx);
                }
                catch (Exception ex)
                {
                    throw new ProgrammerException($"{nameof(HiProDeviceConnection)}:{nameof(ReceiveAsync)} - {Side} failed to read data.", ex);
                }

                return returnByte;
            }
        }

        /// <summary>
        /// Write and read run under one lock hold, so no other caller can slip a transfer in
        /// between the command and its reply.
        /// </summary>
        private async Task<byte[]> SendAndReceive(byte[] bytesToSend, int byteCountToReceive, int? i2CAddress = default)
        {
            // AsyncLock is not reentrant, so this must not call SendAsync or ReceiveAsync, which
            // take the same lock.
            using (await _communicationLock.LockAsync().ConfigureAwait(false))
            {
                var wrapper = ProgrammerConnection.HiPro;

                try
                {
                    await wrapper.WriteAsync(bytesToSend, Side, 0, 0, Convert.ToByte(i2CAddress.GetValueOrDefault(DefaultI2CAddress))).ConfigureAwait(false);
                }
                catch (HiProException hipEx)
                {
                    throw GetProgrammerException($"{nameof(HiProDeviceConnection)}:{nameof(SendAndReceive)} - {Side} failed to write data.", hipEx);
                }
                catch (Exception ex)
                {
                    throw new ProgrammerException($"{nameof(HiProDeviceConnection)}:{nameof(SendAndReceive)} - {Side} failed to write data.", ex);
                }

                var returnByte = Array.Empty<byte>();

                try
                {
                    returnByte = await wrapper.ReadAsync(byteCountToReceive, Side, Convert.ToByte(i2CAddress.GetValueOrDefault(DefaultI2CAddress)), true).ConfigureAwait(false);
                }
                catch (HiProException hipEx)
                {
                    throw GetProgrammerException($"{nameof(HiProDeviceConnection)}:{nameof(SendAndReceive)} - {Side} failed to read data.", hipEx);
                }
                catch (Exception ex)
                {
                    throw new ProgrammerException($"{nameof(HiProDeviceConnection)}:{nameof(SendAndReceive)} - {Side} failed to read data.", ex);
                }

                return returnByte;
            }
        }

        /// <summary>
        /// The wrapper message comes first, then the caller context, then a line keyed by the error
        /// code. For example, code 103 becomes a WiredDeviceI2CNackException with "No
        /// Acknowledgment from device." appended.
        /// </summary>
        private static ProgrammerException GetProgrammerException(string baseMessage, HiProException hipEx)
        {
            var messageBuilder = FormattableString.Invariant($"{hipEx.Message}{Environment.NewLine}\t{baseMessage}");

            switch (hipEx.ErrorCode)
            {
                case 103:
                    return new WiredDeviceI2CNackException(FormattableString.Invariant($"{messageBuilder}{Environment.NewLine}\t No Acknowledgment from device."), hipEx);
                case 102:
                    return new DeviceConnectionException(FormattableString.Invariant($"{messageBuilder}{Environment.NewLine}\t Multiple device responses received at the same time."), hipEx);
                case 101:
                    return new DeviceConnectionException(FormattableString.Invariant($"{messageBuilder}{Environment.NewLine}\t IIC timeout."), hipEx);
                case 100:
                    return new DeviceConnectionException(FormattableString.Invariant($"{messageBuilder}{Environment.NewLine}\t HiPro is in use by another application or GetLastError had no additional info."), hipEx);
                case 104:
                    return new ProgrammerException(FormattableString.Invariant($"{messageBuilder}{Environment.NewLine}\t HiPro is not configured for a protocol. {hipEx}"), hipEx);
                // Unknown codes keep the combined message with no extra explanation.
                default:
                    return new ProgrammerException(messageBuilder, hipEx);
            }
        }

        #endregion

        /// <summary>
        /// Sends a command which fetches Genesis status, from the connected device, to determine if the Genesis device  is capable of programming at 800 kHz.
        /// </summary>
        public bool IsCapableOfHighSpeed()
        {
            return IsCapableOfHighSpeedAsync().AwaitSynchronously();
        }

        /// <summary>
        /// Sends a command which fetches Genesis status, from the connected device, to determine if the Genesis device  is capable of programming at 800 kHz.
        /// </summary>
        public async Task<bool> IsCapableOfHighSpeedAsync()
        {
            try
            {
                // Sends status command 0x53 to address 0x60 and expects two bytes back.
                var returnValue = await SendAndReceive(new byte[] { 0x53 }, 2, 0x60).ConfigureAwait(false);

                // The flag is only logged. Any reply that arrives, flagged or not, counts as
                // capable.
                if (returnValue != null && returnValue.Length >= 2 && (returnValue[0] & GenesisEzairoStatusFlagsI2CErrorMask) != 0)
                {
                    _log.Warn($"Received Ezairo status byte response {returnValue.ToHexString(" ")} which had the I2C error bit set. If this is a Genesis+ device it needs to be reset.");
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Sends a command which fetches Genesis status, from the connected device, to determine if the connected device is a ZENROVIO AID or not.
        /// </summary>
        public async Task<bool> IsZenrovioAidAsync()
        {
            // Uses the default address 0x40. Exceptions are not caught here.
            var returnValue = await SendAndReceive(new byte[] { 0x05 }, 2).ConfigureAwait(false);
            // Assumes at least one byte came back. An empty reply throws IndexOutOfRangeException.
            return returnValue[0] > 0;
        }

        /// <inherited/>
        public IHasSerialNumber ProgrammerId => ProgrammerConnection;
    }
}
