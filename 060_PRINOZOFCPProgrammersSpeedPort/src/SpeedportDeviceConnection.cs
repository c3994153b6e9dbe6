/*
 * Represents one wired device on a side of a Speedport programmer. It checks message sizes against
 * a maximum that is fixed at construction, then forwards reads and writes to the shared
 * SpeedportProgrammerConnection on the channel mapped from its side. Send, Receive and IsConnected
 * are synchronous wrappers over their async counterparts. I2C no-acknowledge failures are
 * rewrapped separately from other errors, so callers can tell the two apart.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Programmers.Speedport.Exceptions;

namespace PRINOZO.FCP.Programmers.SpeedPort
{
    public class SpeedportDeviceConnection : HasWiredDeviceConnectionLifetime, IWiredDeviceConnection, IConnectionMaximumMessageLengthTrait
    {
        private readonly SpeedportProgrammerConnection _programmerConnection;
        /// <summary>
        /// Reads the maximum message size from the programmer connection's
        /// IMaximumMessageSizeCommand component. The other constructor takes that limit from the
        /// caller instead.
        /// </summary>
        public SpeedportDeviceConnection(Side side, SpeedportProgrammerConnection connection) : base(connection, side)
        {
            Side = side;
            _programmerConnection = connection;
            // Stamped once, in UTC, when this object is built.
            ConnectionStartTime = DateTimeOffset.UtcNow;
            MaximumMessageLengthBytes =
                connection.GetComponent<FCP.Programmers.Commands.IMaximumMessageSizeCommand>().MaximumMessageSizeBytes;
        }

        public SpeedportDeviceConnection(Side side, SpeedportProgrammerConnection connection,
            uint maximumMessageLengthBytes) : base(connection, side)
        {
            Side = side;
            _programmerConnection = connection;
            ConnectionStartTime = DateTimeOffset.UtcNow;
            MaximumMessageLengthBytes = maximumMessageLengthBytes;
        }

        public DateTimeOffset ConnectionStartTime { get; }

        public Side Side { get; }

        public bool IsWireless => false;

        public DeviceAddress DeviceAddress => WiredAddresses.GetWiredAddress(Side);

        public void Send(IEnumerable<byte> buffer, int? i2CAddress = null)
            => SendAsync(buffer, i2CAddress).AwaitSynchronously();

        public async Task SendAsync(IEnumerable<byte> buffer, int? i2CAddress = null)
        {
            // The buffer is made into an array so that its length can be checked before the write.
            var bufferArray = buffer.AsArray();

            // A length equal to the maximum is allowed, and so is an empty buffer. For example,
            // with a maximum of 64, a 65-byte buffer throws here before anything is written.
            if (bufferArray.Length > MaximumMessageLengthBytes)
            {
                throw new ArgumentOutOfRangeException(nameof(buffer),
                    FormattableString.Invariant($"Buffer size of {bufferArray.Length} bytes is greater than maximum message length of {MaximumMessageLengthBytes} bytes"));
            }

            try
            {
                // Without an explicit I2C address, 0x40 is used.
                await _programmerConnection.WriteAsync(bufferArray, SpeedportProgrammer.ChannelNumber(Side),
                    i2CAddress ?? 0x40).ConfigureAwait(false);
            }
            catch (I2CNoAckException fe)
            {
                throw new WiredDeviceI2CNackException("Unable to write data to the Speedport.", fe);
            }
            catch (Exception fe)
            {
                throw new ProgrammerException("Error writing data to the Speedport.", fe);
            }
        }

        public byte[] Receive(int byteCount, int? i2CAddress = null)
            => ReceiveAsync(byteCount, i2CAddress).AwaitSynchronously();

        public async Task<byte[]> ReceiveAsync(int byteCount, int? i2CAddress = null, bool allowLogging = true,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            // The valid range is 1 through the maximum inclusive. With a maximum of 64, both 0 and
            // 65 throw.
            if (byteCount <= 0 || byteCount > MaximumMessageLengthBytes)
            {
                throw new ArgumentOutOfRangeException(nameof(byteCount),
                    FormattableString.Invariant($"byteCount {byteCount} is outside of the range of 0 to {MaximumMessageLengthBytes}"));
            }

            try
            {
                return await _programmerConnection.ReadAsync(byteCount, SpeedportProgrammer.ChannelNumber(Side),
                    i2CAddress ?? 0x40, allowLogging, cancellationToken).ConfigureAwait(false);
            }
            catch (I2CNoAckException fe)
            {
                throw new WiredDeviceI2CNackException("Unable to read data from the Speedport.", fe);
            }
            catch (Exception fe)
            {
                // Unlike the write path, which wraps other failures as ProgrammerException, other
                // read failures become DeviceConnectionException.
                throw new DeviceConnectionException("Unable to read data from the Speedport.", fe);
            }
        }

        public bool IsConnected()
        {
            // Once disposed, this returns false without contacting the programmer.
            if (GetIsDisposed())
            {
                return false;
            }

            return IsConnectedAsync().AwaitSynchronously();
        }

        public Task<bool> IsConnectedAsync()
        {
            if (GetIsDisposed())
            {
                return Task.FromResult(false);
            }

            // Connection state comes from the programmer connection for this side, not from this
            // object.
            return _programmerConnection.IsDeviceConnectedAsync(Side);
        }

        public Task<bool> IsZenrovioAidAsync()
            => _programmerConnection.IsZenrovioAidAsync(Side);

        public uint MaximumMessageLengthBytes { get; }

        /// <summary>
        /// The programmer connection itself supplies the serial number.
        /// </summary>
        public IHasSerialNumber ProgrammerId => _programmerConnection;
    }
}
