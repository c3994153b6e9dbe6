using System;
using PRINOZO.Common.Extensions.System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.FCP.Programmers.Connection.Gatt;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol
{
    /// <summary>
    /// Represents a fixed-length byte array with special semantics--the data length is the first byte! This type
    /// is designed to efficiently read and write Bluegiga byte arrays.
    /// </summary>
    public readonly struct BluegigaByteArray : IWriteToBuffer, IHasDataLength, IEquatable<BluegigaByteArray>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BluegigaByteArray"/> struct.
        /// </summary>
        /// <param name="buffer">The buffer where either the first byte is the length of the data (<c>0xXX</c>) or the
        /// array as a whole should be used as actual data bytes.</param>
        /// <param name="isLengthInFirstByte">if set to <c>true</c>, the buffer starts with the length of the array itself.
        /// <c>false</c> indicates it is safe to use the entire buffer directly.</param>
        public BluegigaByteArray(in ReadOnlyMemory<byte> buffer, bool isLengthInFirstByte = false)
        {
            if (isLengthInFirstByte)
            {
                // The first byte gives the data length; Slice throws if the buffer holds fewer
                // bytes than that length.
                int dataLength = buffer.Span[0];
                Data = buffer.Slice(1, dataLength);
                return;
            }

            Data = buffer;
        }

        /// <summary>
        /// Gets the length of the entire data packet including the length byte data.
        /// </summary>
        public BluegigaByteArray(IReadOnlyCollection<byte> data) : this(new ReadOnlyMemory<byte>(data.ToArray()))
        {
        }

        public int DataLength => 1 + Data.Length;

        /// <summary>
        /// Gets the raw data in this byte array (minus the length byte).
        /// </summary>
        public ReadOnlyMemory<byte> Data { get; }

        /// <summary>
        /// Gets a copy of the data in reverse insert order as a collection of bytes. Useful for dealing with Bluegiga API's
        /// in little-Endian when they are really big-endian structures.
        /// </summary>
        public IReadOnlyCollection<byte> GetACopyOfDataInReversedEndianness()
        {
            // Works on a copy, so the bytes in Data keep their order.
            var copyOfData = Data.ToArray();
            Array.Reverse(copyOfData);
            return copyOfData;
        }

        /// <inheritdoc />
        public void WriteToBuffer(in Span<byte> buffer)
        {
            //delicately insert our data length into the request
            buffer[0] = (byte)(DataLength - 1);
            // The target buffer must hold DataLength bytes; a length above 255 would be cut to its
            // low byte in the prefix.
            Span<byte> payloadBuffer = buffer.Slice(1, DataLength - 1);
            this.Data.Span.CopyTo(payloadBuffer);
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            if (obj is BluegigaByteArray other)
            {
                return Equals(other);
            }

            return false;
        }

        /// <inheritdoc/>
        public bool Equals(BluegigaByteArray other)
            => this.DataLength == other.DataLength &&
                EqualityComparer<ReadOnlyMemory<byte>>.Default.Equals(this.Data, other.Data);

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            var hashCode = -976848830;
            hashCode = hashCode * -1521134295 + DataLength.GetHashCode();
            // This hash follows memory identity, not contents, matching Equals.
            hashCode = hashCode * -1521134295 + Data.GetHashCode();
            return hashCode;
        }

        /// <summary>
        /// Emulates the equality operator for the BluegigaByteArray class.
        /// </summary>
        /// <param name="left">The first value.</param>
        /// <param name="right">The second value.</param>
        /// <returns><c>true</c> if the values are equal; <c>false</c> otherwise.</returns>
        public static bool operator == (BluegigaByteArray left, BluegigaByteArray right) => left.Equals(right);

        /// <summary>
        /// Emulates the inequality operator for the BluegigaByteArray class.
        /// </summary>
        /// <param name="left">The first value.</param>
        /// <param name="right">The second value.</param>
        /// <returns><c>false</c> if the values are equal; <c>true</c> otherwise.</returns>
        public static bool operator != (BluegigaByteArray left, BluegigaByteArray right) => !(left == right);

        void IWriteToBuffer.WriteToBuffer(in Span<byte> buffer) => WriteToBuffer(buffer);
    }

    /// <summary>
    /// Extension methods for the <see cref="BluegigaByteArray"/> type.
    /// </summary>
    public static class BluegigaByteArrayExtensions
    {
        /// <summary>
        /// Converts a <see cref="BluegigaByteArray"/> to a Bluetooth UUID value.
        /// </summary>
        public static Uuid ToUuid(this BluegigaByteArray byteArray) => new Uuid(byteArray.GetACopyOfDataInReversedEndianness());
    }
}
