using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.LogicalModel;
using PRINOZO.Common.Serialization;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Parsed reply to the get-number-of-records-available request: a length byte followed by eight
    /// field bytes, nine bytes in all.
    /// </summary>
    internal class InternalMmGetNumberOfRecordsAvailableV2Response : IInternalMmGetNumberOfRecordsAvailableV2Response
    {
        #region Private fields
        private readonly ArraySegment<byte> _rawBytes;
        #endregion

        #region Constructors
        /// <summary>
        /// Creates an instance of InternalMmGetNumberOfRecordsAvailableV2Response from raw bytes. 
        /// The remaining unprocessed bytes are available from the <param name="remainingBytes" /> field.
        /// </summary>
        /// <param name="rawBytes">Byte array containing the command to extract.</param>
        /// <param name="remainingBytes">Array segment containing the remaining bytes outside of this message.</param>
        public InternalMmGetNumberOfRecordsAvailableV2Response(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var values = FromBytes(rawBytes, out remainingBytes);
            // Keeps only this message's bytes for GetBytes and ToString. When bytes follow, the
            // span ends where remainingBytes starts; otherwise the whole input is kept, including
            // any bytes past Length.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;
            Length = values.Length;
            ReturnCode = values.ReturnCode;
            SequencePresent = values.SequencePresent;
            NumberOfRecordsAvailable = values.NumberOfRecordsAvailable;
            NewestSequenceNumber = values.NewestSequenceNumber;
            // These checks use the full range of each type, so they can never throw; they only
            // keep the same pattern as other messages.
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(NumberOfRecordsAvailable, nameof(NumberOfRecordsAvailable), (ushort)0, ushort.MaxValue);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(NewestSequenceNumber, nameof(NewestSequenceNumber), 0u, uint.MaxValue);
        }
        #endregion

        #region Public properties
        public byte Length { get; }

        public MmErrorCodes ReturnCode { get; }

        public bool SequencePresent { get; }

        public ushort NumberOfRecordsAvailable { get; }

        public uint NewestSequenceNumber { get; }
        #endregion

        #region Public static methods

        /// <summary>
        /// Converts InternalMmGetNumberOfRecordsAvailableV2Response fields into an array of bytes.
        /// </summary>
        /// <param name="returnCode">MmErrorCodes returnCode field.</param>
        /// <param name="sequencePresent">Bool sequencePresent field.</param>
        /// <param name="numberOfRecordsAvailable">Ushort numberOfRecordsAvailable field.</param>
        /// <param name="newestSequenceNumber">Uint newestSequenceNumber field.</param>
        public static IReadOnlyList<byte> ToBytes(MmErrorCodes returnCode, bool sequencePresent, ushort numberOfRecordsAvailable, uint newestSequenceNumber)
        {
            var _bytes = new List<byte>();
            // Byte Length = length byte + all fields
            byte length = 8;
            _bytes.Add(length);
            // ReturnCode encoding
            _bytes.AddRange(((int)returnCode).ToBigEndianBytes(1));
            // sequencePresent encoding
            byte sequencePresentByte = 0;
            if (sequencePresent)
            {
                // Only bit 0 carries the flag; the other seven bits of this byte are always
                // written as zero.
                sequencePresentByte |= 0x01;
            }
            _bytes.Add(sequencePresentByte);
            // NumberOfRecordsAvailable encoding
            _bytes.AddRange(numberOfRecordsAvailable.ToBigEndianBytes(2));
            // NewestSequenceNumber encoding
            _bytes.AddRange(newestSequenceNumber.ToBigEndianBytes(4));
            // Append padding that was not explicitly included in the encoding to the data.
            if(_bytes.Count < 9)
            {
                _bytes.AddRange(new byte[9 - _bytes.Count]);
            }
            return _bytes;
        }

        /// <summary>
        /// Converts a byte array into its typed fields representation.
        /// The remaining unprocessed bytes are available from the <param name="remainingBytes" /> field.
        /// </summary>
        /// <param name="bytes">Byte array containing the command to extract.</param>
        /// <param name="remainingBytes">Array segment containing the remaining bytes outside of this message.</param>
        public static (byte Length, MmErrorCodes ReturnCode, bool SequencePresent, ushort NumberOfRecordsAvailable, uint NewestSequenceNumber) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // Nine bytes are required even if the length byte claims less; this is why the
            // per-field Count guards below can never fall back to their defaults.
            if (bytes.Count < 9)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes),
                    "Data contains less than the minimum number of bytes for MmGetNumberOfRecordsAvailableV2");
            }

            // Length
            var Length = bytes.Array[bytes.Offset];

            // Verify Length
            if (Length < 8 || bytes.Count < Length + 1)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes),
                    "The aid returned insufficient data for MmGetNumberOfRecordsAvailableV2");
            }

            // ReturnCode
            var ReturnCode = (MmErrorCodes) (bytes.Count < 2 ? 0 : bytes.Array[bytes.Offset + 1]);

            // SequencePresent
            var SequencePresent = (bytes.Count < 3) ? false : (bytes.Array[bytes.Offset + 2] & 0x1) != 0;

            // NumberOfRecordsAvailable
            var NumberOfRecordsAvailable = (bytes.Count < 5) ? (ushort)0 : bytes.GetUInt16(3, true);

            // NewestSequenceNumber
            var NewestSequenceNumber = (bytes.Count < 9) ? 0u : bytes.GetUInt32(5, true);
            
            // Return the remaining bytes outside of this message
            remainingBytes = bytes.Count > Math.Max(9, Length + 1) ? bytes.Skip(Math.Max(9, Length + 1)) : PiccoloProtocolExtensions.EmptyByteArray;

            return (Length, ReturnCode, SequencePresent, NumberOfRecordsAvailable, NewestSequenceNumber);
        }
        #endregion

        #region Public overrides
        /// <summary>
        /// String representation of the message for easy logging and debugging.
        /// </summary>
        public override string ToString()
        {
            var builder = new StringBuilder("MmGetNumberOfRecordsAvailableV2Response(");
            builder.Append($"Length: {Length}");
            builder.Append($", ReturnCode: {ReturnCode}");
            builder.Append($", SequencePresent: {SequencePresent}");
            builder.Append($", NumberOfRecordsAvailable: {NumberOfRecordsAvailable}");
            builder.Append($", NewestSequenceNumber: {NewestSequenceNumber}");
            // Shows the raw bytes kept for this message, so a decoding mismatch can be checked
            // against the wire data.
            builder.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
            builder.Append(")");
            return builder.ToString();
        }
        #endregion

        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
    }
}
