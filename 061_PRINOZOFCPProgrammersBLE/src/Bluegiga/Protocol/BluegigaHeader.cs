using System;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol
{
    /// <summary>
    /// Represents an immutable command message header.
    /// </summary>
    /// <exception cref="System.ArgumentOutOfRangeException">payloadLength must be between 0 and the maximum packet length!</exception>
    public readonly struct BluegigaHeader: IEquatable<BluegigaHeader>, IWriteToBuffer, IHasDataLength, IHasCommandCode
    {
        /// <summary>
        /// The size of the header in bytes.
        /// </summary>
        public const int HeaderByteLength = 4;

        /// <summary>
        /// The maximum number of bytes a command or message payload can contain.
        /// </summary>
        public const int MaximumPayloadByteLength = 2048;

        /// <summary>
        /// Initializes a new instance of the <see cref="BluegigaHeader"/> struct.
        /// </summary>
        /// <param name="isEvent"><c>true</c> if this is an event-type packet.</param>
        /// <param name="payloadLength">The length of the following payload.</param>
        /// <param name="commandClass">The command class.</param>
        /// <param name="commandId">The command identifier.</param>
        public BluegigaHeader(bool isEvent, int payloadLength, CommandClassId commandClass, byte commandId)
        {
            this.IsEvent = isEvent;
            // Lengths above 2047 cannot be held in the 11 length bits written by WriteToBuffer.
            this.DataLength = payloadLength.ThrowIfOutOfBounds(nameof(payloadLength), 0, BluegigaHeader.MaximumPayloadByteLength);
            this.CommandClass = commandClass;
            this.CommandCode = commandId;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BluegigaHeader"/> struct.
        /// </summary>
        /// <param name="headerBuffer">The header buffer. It must be at least 4 bytes long in order to be parsed.</param>
        public BluegigaHeader(in ReadOnlySpan<byte> headerBuffer) : this()
        {
            headerBuffer.Length.ThrowIfLessThan(nameof(headerBuffer), HeaderByteLength);
            // Bit 7 of the first byte marks an event.
            this.IsEvent = (headerBuffer[0] & 0x80) != 0;
            // The length is 11 bits: the low three bits of byte 0 are the high part and byte 1 the
            // low part. Bytes 0x03 and 0x10 give 0x310, which is 784.
            this.DataLength = (headerBuffer[0] & 0b00000111) << 8;
            this.DataLength += headerBuffer[1];

            this.CommandClass = (CommandClassId)headerBuffer[2];
            this.CommandCode = headerBuffer[3];
        }

        /// <summary>
        /// Gets the length of the payload data. If the payload is spread over multiple packets it is not the
        /// length of the <i>current</i> subpacket, but the length of the entire payload.
        /// </summary>
        public int DataLength { get; }

        /// <summary>
        /// Gets the command class ID for the message.
        /// </summary>
        public CommandClassId CommandClass { get; }

        /// <summary>
        /// Gets the command code for the header.
        /// </summary>
        public byte CommandCode { get; }

        /// <summary>
        /// Gets a value indicating whether this packet is an event.
        /// </summary>
        public bool IsEvent { get; }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            if (obj is BluegigaHeader other)
            {
                return this.Equals(other);
            }

            return false;
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            var hashCode = -1530698675;
            hashCode = hashCode * -1521134295 + IsEvent.GetHashCode();
            hashCode = hashCode * -1521134295 + DataLength.GetHashCode();
            hashCode = hashCode * -1521134295 + CommandClass.GetHashCode();
            hashCode = hashCode * -1521134295 + CommandCode.GetHashCode();
            return hashCode;
        }

        /// <inheritdoc/>
        public bool Equals(BluegigaHeader other)
            => this.IsEvent == other.IsEvent && this.CommandClass == other.CommandClass &&
                this.CommandCode == other.CommandCode && this.DataLength == other.DataLength;

        //this is a struct so this definition should be faster...still must be at least 4 bytes within the buffer
        //is a header.
        /// <inheritdoc />
        public void WriteToBuffer(in Span<byte> buffer)
        {
            buffer.Length.ThrowIfLessThan(nameof(buffer), HeaderByteLength);
            // Byte 0 is set from the event bit first, and the upper three length bits are then
            // ORed into it.
            buffer[0] = (byte)(IsEvent ? 0x80 : 0);
            // Only three high bits are kept, so a length of 2048 would be written as 0.
            buffer[0] = (byte)(buffer[0] | (DataLength >> 8) & 0b00000111);
            buffer[1] = (byte)(DataLength & 0xFF);
            buffer[2] = (byte)CommandClass;
            buffer[3] = CommandCode;
        }

        /// <summary>
        /// Emulates the equality operator for the <see cref="BluegigaHeader"/> struct.
        /// </summary>
        /// <param name="left">The first value.</param>
        /// <param name="right">The second value.</param>
        /// <returns><c>true</c> if the values are equal; <c>false</c> otherwise.</returns>
        public static bool operator == (BluegigaHeader left, BluegigaHeader right) => left.Equals(right);

        /// <summary>
        /// Emulates the inequality operator for the <see cref="BluegigaHeader"/> struct.
        /// </summary>
        /// <param name="left">The first value.</param>
        /// <param name="right">The second value.</param>
        /// <returns><c>false</c> if the values are equal; <c>true</c> otherwise.</returns>
        public static bool operator != (BluegigaHeader left, BluegigaHeader right) => !(left == right);

        void IWriteToBuffer.WriteToBuffer(in Span<byte> buffer) => WriteToBuffer(buffer);
    }

    /// <summary>
    /// Provides extension methods for the <see cref="BluegigaHeader"/> type.
    /// </summary>
    public static class BluegigaHeaderExtensions
    {
        /// <summary>
        /// Returns the bluegiga message structure constructed from the header and payload buffer.
        /// </summary>
        /// <param name="header">The header.</param>
        /// <param name="payloadBufferWithSpaceForHeaderAtFront">The payload buffer with space for the header at the front.</param>
        public static BluegigaMessage FillHeaderToBufferAndCreateMessage(this in BluegigaHeader header, Memory<byte> payloadBufferWithSpaceForHeaderAtFront)
        {
            // The buffer must hold the four header bytes followed by the whole payload; the header
            // is written over its first four bytes.
            payloadBufferWithSpaceForHeaderAtFront.Length.ThrowIfLessThan(nameof(payloadBufferWithSpaceForHeaderAtFront),
                BluegigaHeader.HeaderByteLength + header.DataLength);
            header.WriteToBuffer(payloadBufferWithSpaceForHeaderAtFront.Span);
            return new BluegigaMessage(header, payloadBufferWithSpaceForHeaderAtFront);
        }
    }
}
