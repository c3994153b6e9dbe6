using PRINOZO.Common.Extensions.System;
using System;
using System.Collections.Generic;
using System.Text;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Response for command There is either not enough show stat data for this command (1a), or we have history and this command is ignored (1b).
    /// </summary>
    internal class RfGetStatusV1aResponse : IRfGetStatusV1aResponse
    {
        private readonly ArraySegment<byte> _rawBytes;

        /// <summary>
        /// Number of actual bytes in the response, not including the length byte.
        /// </summary>
        public byte Length { get; }
        /// <summary>
        /// Part of system ready.
        /// </summary>
        public bool Ready { get; }
        /// <summary>
        /// Bootloader = 0b, Application = 1b MM_Ready flipped (active) to true only when everything else is good.
        /// </summary>
        public bool ActiveImageType { get; }
        /// <summary>
        /// Decoded from bit 2 of the status byte.
        /// </summary>
        public bool HighSpeedMode { get; }
        /// <summary>
        /// Decoded from bit 3 of the status byte.
        /// </summary>
        public bool BondableMode { get; }

        /// <summary>
        /// ctor.
        /// </summary>
        public RfGetStatusV1aResponse(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var fields = FromBytes(rawBytes, out remainingBytes);

            // Keeps only this frame's bytes when more data follows.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;

            (Length, Ready, ActiveImageType, HighSpeedMode, BondableMode) = fields;
        }

        /// <summary>
        /// Converts to byte list.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(bool ready, bool activeImageType, bool highSpeedMode, bool bondableMode)
        {
            var bytes = new List<byte>();

            // One status byte follows, so the encoding is two bytes.
            byte length = 1; // Number of actual bytes in the response, not including the length byte.
            bytes.Add(length);

            // Bits 0 to 3 hold ready, image type, high speed and bondable; e.g. all four set gives
            // 0x0F.
            byte flags = 0x00;
            if (ready)
            {
                flags |= 0x01;
            }

            if (activeImageType)
            {
                flags |= 0x02;
            }

            if (highSpeedMode)
            {
                flags |= 0x04;
            }

            if (bondableMode)
            {
                flags |= 0x08;
            }
            bytes.Add(flags);

            // Never true, because two bytes already exist.
            if (bytes.Count < 1) // Minimum length is 1 byte
            {
                bytes.AddRange(new byte[1 - bytes.Count]);
            }

            return bytes;
        }

        /// <summary>
        /// Converts from byte list.
        /// </summary>
        public static (byte Length, bool Ready, bool ActiveImageType, bool HighSpeedMode, bool BondableMode) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // An empty segment has no length byte.
            if (bytes.Count < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for RfGetStatusV1a");
            }

            byte length = bytes.Array[bytes.Offset]; // Number of actual bytes in the response, not including the length byte.

            // Rejects a frame shorter than its declared length.
            if (bytes.Count < length + 1)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for RfGetStatusV1a");
            }

            // Ready
            bool ready = bytes.Count >= 2 && (bytes.Array[bytes.Offset + 1] & 0x01) != 0;

            // Active image type
            bool activeImageType = bytes.Count >= 2 && (bytes.Array[bytes.Offset + 1] & 0x02) != 0;

            // High speed mode
            bool highSpeedMode = bytes.Count >= 2 && (bytes.Array[bytes.Offset + 1] & 0x04) != 0;

            // Bondable mode
            bool bondableMode = bytes.Count >= 2 && (bytes.Array[bytes.Offset + 1] & 0x08) != 0;

            // Length 1 consumes two bytes, so e.g. Count 4 leaves two.
            remainingBytes = bytes.Count > Math.Max(1, length + 1) ? bytes.Skip(Math.Max(1, length + 1))
                                                                   : PiccoloProtocolExtensions.EmptyByteArray;

            return (length, ready, activeImageType, highSpeedMode, bondableMode);
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            // Lists every flag plus the raw hex for log comparison.
            StringBuilder sb = new StringBuilder("RfGetStatusV1aResponse(");
            sb.Append($"Length: {Length}");
            sb.Append($", Ready: {Ready}");
            sb.Append($", ActiveImageType: {ActiveImageType}");
            sb.Append($", HighSpeedMode: {HighSpeedMode}");
            sb.Append($", BondableMode: {BondableMode}");
            sb.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
            sb.Append(")");

            return sb.ToString();
        }

        /// <inheritdoc/>
        public IReadOnlyList<byte> GetBytes()
        {
            // Returns the trimmed slice kept at construction.
            return _rawBytes;
        }
    }
}
