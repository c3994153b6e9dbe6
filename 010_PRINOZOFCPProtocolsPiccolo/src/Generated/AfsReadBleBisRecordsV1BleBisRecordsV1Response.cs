/*
 * Decodes and encodes a reply made of a 3-byte length, four version bytes that must be 3, 0, 0, 0,
 * and then zero or more 68-byte records. FromBytes checks the header, hands the record bytes to
 * the frame class's ArrayFromBytes and returns, through an out parameter, whatever follows the
 * declared length. The constructor keeps the decoded frames, the length value and only the bytes
 * the reply used. ToBytes writes the same layout, encoding each frame with the frame class's
 * ToBytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{

    internal  class AfsReadBleBisRecordsV1BleBisRecordsV1Response : IAfsReadBleBisRecordsV1BleBisRecordsV1Response
    {
        private readonly ArraySegment<byte> _rawBytes;

        /// <summary>
        /// remainingBytes comes back from FromBytes. When anything follows the reply, _rawBytes is
        /// trimmed to end where remainingBytes starts, which requires remainingBytes to lie in the
        /// same array, after rawBytes. E.g. a 150-byte segment with length 140 leaves 7 remaining
        /// bytes, so _rawBytes keeps 143.
        /// </summary>
        public AfsReadBleBisRecordsV1BleBisRecordsV1Response(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var allFrames = AfsReadBleBisRecordsV1BleBisRecordsV1Response.FromBytes(rawBytes, out remainingBytes);
            // The length is read again from the first three bytes, which FromBytes has already
            // required to be present.
            LengthRead = rawBytes.GetUInt24(0);
            _rawBytes = remainingBytes.Count > 0
                ? new ArraySegment<byte>(
                    rawBytes.Array,
                    rawBytes.Offset,
                    remainingBytes.Offset - rawBytes.Offset
                )
                : rawBytes;
            BleBisRecordsV1Frame = allFrames;
        }

        /// <summary>Data field</summary>
        public uint LengthRead { get; }

        /// <summary>Data field</summary>
        public IReadOnlyList<IAfsReadBleBisRecordsV1BleBisRecordsV1Frame> BleBisRecordsV1Frame { get; }

        /// <summary>
        /// The four version bytes the decoder insists on, in the order revision, minor, major,
        /// reserved; ToBytes writes the same values as literals.
        /// </summary>
        public static byte VersionRevision { get; } = 3;

        public static byte VersionMinor { get; } = 0;

        public static byte VersionMajor { get; } = 0;

        public static byte VersionReserved { get; } = 0;

        public static IReadOnlyList<byte> ToBytes(IReadOnlyList<IAfsReadBleBisRecordsV1BleBisRecordsV1Frame> bleBisRecordsV1Frame)
        {
            var result = new List<byte>();
            var lengthReadIndex = 0u;
            // The length counts the four version bytes plus 68 per record, but not the three
            // length bytes themselves; e.g. two records give 140, and the whole output is 143
            // bytes.
            lengthReadIndex = (uint)(4 + bleBisRecordsV1Frame.Count * 68);

            // Writes the 3-byte header that FromBytes and the constructor read back with
            // GetUInt24.
            result.AddRange(lengthReadIndex.ToBigEndianBytes(3));
            result.Add(3);
            result.Add(0);
            result.Add(0);
            result.Add(0);
            // Every record goes through the frame's ToBytes, so a wrong-length array field in any
            // record throws and nothing is returned.
            foreach (var x in bleBisRecordsV1Frame)
            {
                result.AddRange(AfsReadBleBisRecordsV1BleBisRecordsV1Frame.ToBytes(
                        x.Encrypted,
                        x.AddressType,
                        x.Address,
                        x.BroadcastId,
                        x.BroadcastCode,
                        x.Name,
                        x.ProductId,
                        x.ProductVersion,
                        x.VendorId,
                        x.Age
                    ));
            }

            if (result.Count < 3)
            {
                result.AddRange(new byte[3 - result.Count]);
            }

            return result;
        }

        /// <summary>
        /// Decoding requires the declared length to fit in the input and each version byte to
        /// match. A mismatch throws PiccoloProtocolCommandException naming the first wrong byte.
        /// </summary>
        public static IReadOnlyList<IAfsReadBleBisRecordsV1BleBisRecordsV1Frame> FromBytes(
            ArraySegment<byte> bytes,
            out ArraySegment<byte> remainingBytes
        )
        {
            const string UnexpectedData = "Data contains less than the minimum number of bytes for AfsReadBleBisRecordsV1";
            if (bytes.Count < 3)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), UnexpectedData);
            }

            var lengthRead = bytes.GetUInt24(0);
            // The frame slice further down needs 3 + lengthRead bytes, and the 4 version bytes are
            // always read, so at least 7 bytes must be present.
            if (lengthRead < 0 || bytes.Count < lengthRead + 3 || bytes.Count < 7)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for AfsReadBleBisRecordsV1");
            }

            // The read position steps through 3 to 6 for the version bytes and ends at 7, where
            // the first record begins.
            uint offset = 3;

            if (bytes.Array[bytes.Offset + offset] != VersionRevision)
            {
                throw new PiccoloProtocolCommandException("Unexpected versionRevision value");
            }

            offset++;
            if (bytes.Array[bytes.Offset + offset] != VersionMinor)
            {
                throw new PiccoloProtocolCommandException("Unexpected versionMinor value");
            }

            offset++;
            if (bytes.Array[bytes.Offset + offset] != VersionMajor)
            {
                throw new PiccoloProtocolCommandException("Unexpected versionMajor value");
            }

            offset++;
            if (bytes.Array[bytes.Offset + offset] != VersionReserved)
            {
                throw new PiccoloProtocolCommandException("Unexpected versionReserved value");
            }

            offset++;

            // The record region is lengthRead minus the 4 version bytes. When lengthRead is below
            // 4, the uint subtraction wraps, e.g. 0 becomes -4 after the int cast, so the region
            // is empty and no frames result. A region that isn't a multiple of 68 loses its tail
            // in ArrayFromBytes.
            var bleBisRecordsV1Frame =
                AfsReadBleBisRecordsV1BleBisRecordsV1Frame.ArrayFromBytes((int)(lengthRead - 4) <= 0 ? PiccoloProtocolExtensions.EmptyByteArray : new ArraySegment<byte>(bytes.Array, bytes.Offset + (int)offset, (int)lengthRead - 4));

            // Everything past the 3 length bytes plus lengthRead is handed back as remainingBytes;
            // input used up exactly yields the shared empty array.
            remainingBytes = bytes.Count > (int)Math.Max(3, lengthRead + 3) ? bytes.Skip((int)Math.Max(3, lengthRead + 3)) : PiccoloProtocolExtensions.EmptyByteArray;

            return bleBisRecordsV1Frame;
        }

        public override string ToString()
        {
            return ToString(true);
        }

        /// <summary>
        /// With includeFrames, each record gets its own line prefixed by its index. The raw reply
        /// bytes in hex always end the string.
        /// </summary>
        public string ToString(bool includeFrames)
        {
            var builder = new System.Text.StringBuilder(nameof(AfsReadBleBisRecordsV1BleBisRecordsV1Response) + "(");
            builder.Append($"{nameof(LengthRead)}: {this.LengthRead}");
            builder.Append($", {nameof(VersionRevision)}: {VersionRevision}");
            builder.Append($", {nameof(VersionMinor)}: {VersionMinor}");
            builder.Append($", {nameof(VersionMajor)}: {VersionMajor}");
            builder.Append($", {nameof(VersionReserved)}: {VersionReserved}");
            if (includeFrames)
            {
                builder.AppendLine($", {nameof(BleBisRecordsV1Frame)}: {BleBisRecordsV1Frame.Count}");
                for (int i = 0; i < this.BleBisRecordsV1Frame.Count; i++)
                {
                    builder.Append($"[{i}]: ");
                    builder.AppendLine(this.BleBisRecordsV1Frame[i].ToString());
                }
            }

            builder.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");

            builder.Append(")");

            return builder.ToString();
        }

        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
    }
}
