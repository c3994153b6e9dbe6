using PRINOZO.Common.Extensions.System;
using System;
using System.Collections.Generic;
using System.Text;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Response for command There is either not enough show stat data for this command (1a), or we have history and this command is ignored (1b).
    /// </summary>
    internal class RfGetStatusV1bResponse : IRfGetStatusV1bResponse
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
        /// Bit 2 of the status byte.
        /// </summary>
        public bool HighSpeedMode { get; }
        /// <summary>
        /// Bit 3 of the status byte.
        /// </summary>
        public bool BondableMode { get; }
        /// <summary>
        /// Bit 4 of the status byte; it is the only field not present in V1a.
        /// </summary>
        public bool BleE2eConnected { get; }

        /// <summary>
        /// ctor.
        /// </summary>
        public RfGetStatusV1bResponse(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var fields = FromBytes(rawBytes, out remainingBytes);

            // Kept bytes end where the remainder begins, if one exists.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;

            (Length, Ready, ActiveImageType, HighSpeedMode, BondableMode, BleE2eConnected) = fields;
        }

        /// <summary>
        /// Converts to byte list.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(bool ready, bool activeImageType, bool highSpeedMode, bool bondableMode, bool bleE2eConnected)
        {
            var bytes = new List<byte>();

            // One status byte follows the length byte.
            byte length = 1; // Number of actual bytes in the response, not including the length byte.
            bytes.Add(length);

            // Bits 0 to 4 are used; e.g. all five set gives 0x1F.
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

            if (bleE2eConnected)
            {
                flags |= 0x10;
            }
            bytes.Add(flags);

            // Unreachable, because two bytes are always present here.
            if (bytes.Count < 1) // Minimum length is 1 byte
            {
                bytes.AddRange(new byte[1 - bytes.Count]);
            }

            return bytes;
        }

        /// <summary>
        /// Converts from byte list.
        /// </summary>
        public static (byte Length, bool Ready, bool ActiveImageType, bool HighSpeedMode, bool BondableMode, bool BleE2eConnected) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // At least the length byte must be present.
            if (bytes.Count < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for RfGetStatusV1b");
            }

            byte length = bytes.Array[bytes.Offset]; // Number of actual bytes in the response, not including the length byte.

            // The declared payload must be fully present.
            if (bytes.Count < length + 1)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for RfGetStatusV1b");
            }

            // Ready
            bool ready = bytes.Count >= 2 && (bytes.Array[bytes.Offset + 1] & 0x01) != 0;

            // Active image type
            bool activeImageType = bytes.Count >= 2 && (bytes.Array[bytes.Offset + 1] & 0x02) != 0;

            // High speed mode
            bool highSpeedMode = bytes.Count >= 2 && (bytes.Array[bytes.Offset + 1] & 0x04) != 0;

            // Bondable mode
            bool bondableMode = bytes.Count >= 2 && (bytes.Array[bytes.Offset + 1] & 0x08) != 0;

            // BLE E2E connected
            bool bleE2eConnected = bytes.Count >= 2 && (bytes.Array[bytes.Offset + 1] & 0x10) != 0;

            // Skips the length byte and the payload; whatever follows is left for the next parser.
            remainingBytes = bytes.Count > Math.Max(1, length + 1) ? bytes.Skip(Math.Max(1, length + 1))
                                                                   : PiccoloProtocolExtensions.EmptyByteArray;

            return (length, ready, activeImageType, highSpeedMode, bondableMode, bleE2eConnected);
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            // Hex of the raw bytes follows the decoded flags.
            StringBuilder sb = new StringBuilder("RfGetStatusV1bResponse(");
            sb.Append($"Length: {Length}");
            sb.Append($", Ready: {Ready}");
            sb.Append($", ActiveImageType: {ActiveImageType}");
            sb.Append($", HighSpeedMode: {HighSpeedMode}");
            sb.Append($", BondableMode: {BondableMode}");
            sb.Append($", BleE2eConnected: {BleE2eConnected}");
            sb.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
            sb.Append(")");

            return sb.ToString();
        }

        /// <inheritdoc/>
        public IReadOnlyList<byte> GetBytes()
        {
            // Returns only this frame's bytes.
            return _rawBytes;
        }
    }
}
