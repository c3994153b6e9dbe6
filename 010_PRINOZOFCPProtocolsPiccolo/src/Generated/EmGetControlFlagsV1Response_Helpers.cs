using System;
using System.Collections.Generic;
using System.Text;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.Common.Extensions.System;
using static PRINOZO.Common.Extensions.System.EnumerableExtensions;

// ReSharper disable InconsistentNaming

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal partial class EmGetControlFlagsV1Response
    {
        #region Properties

        /// <summary>
        /// Length of data in response
        /// [<c>Range 0-29</c>]
        /// </summary>
        public Byte Length { get; }

        /// <summary>
        /// [<c>Range 0-255</c>]
        /// </summary>
        public Byte Inhibit { get; }

        /// <summary>
        /// [<c>Range 0-255</c>]
        /// </summary>
        public Byte Force { get; }

        #endregion

        /// <summary>
        /// Encodes a Get Control Flags Version 1 response to the specified buffer starting at the given buffer
        /// offset
        /// </summary>
        /// <param name="inhibit">[<c>Range 0-255</c>], Inhibit control flag value</param>
        /// <param name="force">[<c>Range 0-255</c>], Force control flag value</param>
        /// <returns>An array of bytes containing the encoded response</returns>
        public static IReadOnlyList<byte> ToBytes(Byte inhibit, Byte force)
        {
            // Layout is one length byte followed by the data bytes; here Length 2, Inhibit, Force,
            // for example 5, 1 gives 02 05 01.
            var rawBytes = new List<byte>();

            // Length
            Byte length = 2;
            // The length counts data bytes only, not itself.
            rawBytes.Add(length);

            // Data
            rawBytes.AddRange(inhibit.ToBigEndianBytes(1));
            // Each flag is written as a single byte.
            rawBytes.AddRange(force.ToBigEndianBytes(1));

            // Minimum size for this field.
            if (rawBytes.Count < 1)
                rawBytes.AddRange(new byte[1 - rawBytes.Count]);

            // The list already holds three bytes, so the minimum-size padding above never adds
            // anything.
            return rawBytes;
        }

        /// <summary>
        /// Decodes a Get Control Flags Version 1 response from the specified buffer starting at the given buffer
        /// offset.
        /// </summary>
        /// <param name="bytes">Buffer to decode</param>
        /// <param name="remainingBytes">Any bytes remaining after the decode operation</param>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when not enough data exists to decode.</exception>
        public static (
            Byte Length,
            Byte Inhibit,
            Byte Force)
            FromBytes(
                ArraySegment<byte> bytes,
                out ArraySegment<byte> remainingBytes)
        {
            // Ensure more data exists to decode
            if (bytes.Count < 1)
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for EmGetControlFlagsV1");

            // Decode encoded length.
            byte length = bytes.Array[bytes.Offset];

            // Ensure enough data exists to decode
            if (bytes.Count < (length + 1))
                throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for EmGetControlFlagsV1");

            // Decode Inhibit
            byte inhibit = bytes.Count < 2 ? (byte)0 : bytes.Array[bytes.Offset + 1];

            // Decode Force
            byte force = bytes.Count < 3 ? (byte)0 : bytes.Array[bytes.Offset + 2];

            // Any bytes dangling after termination of the decode operation.
            remainingBytes = bytes.Count > Math.Max(1, length + 1)
                ? bytes.Skip(Math.Max(1, length + 1))
                : PiccoloProtocolExtensions.EmptyByteArray;

            // Length 2 on a 4-byte segment 02 05 01 09 gives Inhibit 5, Force 1 and a remainder of
            // the single byte 09; a missing flag byte decodes as zero.
            return (
                Length: length,
                Inhibit: inhibit,
                Force: force);
        }

        /// <summary>
        /// Returns a human readable string about the object
        /// </summary>
        /// <returns>A human readable string</returns>
        public override string ToString()
        {
            // Summary for debug logs; the raw bytes are listed so a wrong decode can be compared
            // with what arrived.
            var sb = new StringBuilder(nameof(EmGetControlFlagsV1Response) + "(");

            sb.Append($"Length: {Length}");
            sb.Append($", Inhibit: {Inhibit}");
            sb.Append($", Force: {Force}");
            // Shows only the bytes this response used, not the trailing remainder.
            sb.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");

            sb.Append(")");

            return sb.ToString();
        }

        public IReadOnlyList<byte> GetBytes()
        {
            // Returns the span recorded at construction, which excludes any bytes belonging to a
            // following message.
            return _rawBytes;
        }
    }
}
