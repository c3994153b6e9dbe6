using System;
using System.Collections.Generic;
using System.Text;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <inheritdoc cref="IDfuGetControlFlagsV1Response" />
    internal class DfuGetControlFlagsV1Response : IDfuGetControlFlagsV1Response
    {
        private readonly ArraySegment<byte> _rawBytes;

        /// <summary>
        /// Initializes a new instance of the <see cref="DfuGetControlFlagsV1Response" /> class.
        /// </summary>
        /// <param name="rawBytes">Raw bytes representation,</param>
        /// <param name="remainingBytes">Segment containing the bytes not used when decoding this response.</param>
        public DfuGetControlFlagsV1Response(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var decoded = FromBytes(rawBytes, out remainingBytes);

            // The stored segment shares the caller's array without copying. Its count is the
            // distance from the start to the remainder. Example: offset 10 with a remainder at 13
            // keeps 3 bytes.
            _rawBytes = remainingBytes.Count > 0
                            ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset,
                                                     remainingBytes.Offset - rawBytes.Offset)
                            : rawBytes;

            Length = decoded.Length;
            Inhibit = decoded.Inhibit;
            Force = decoded.Force;
            
            // Both values are bytes, so these checks cannot fail.
            Inhibit.ThrowIfOutOfBounds(nameof(Inhibit), 0x00, 0xFF);
            Force.ThrowIfOutOfBounds(nameof(Force), 0x00, 0xFF);
        }

        /// <inheritdoc />
        public byte Length { get; }
    
        /// <inheritdoc />
        public byte Inhibit { get; }
    
        /// <inheritdoc />
        public byte Force { get; }
    

        /// <summary>
        /// Gets the bytes that represent this <see cref="DfuGetControlFlagsV1Response" />.
        /// </summary>
        /// <param name="inhibit">Inhibit.</param>
        /// <param name="force">Force.</param>
        /// <returns>The list of bytes that represent this <see cref="DfuGetControlFlagsV1Response" />.</returns>
        public static IReadOnlyList<byte> ToBytes(byte inhibit, byte force)
        {
            var response = new List<byte>();

            // Unlike the notifications, the response starts directly with the length byte, with no
            // cmd or subcmd header.
            byte length = 2;
            response.Add(length);


            response.AddRange(inhibit.ToBigEndianBytes(1));

            response.AddRange(force.ToBigEndianBytes(1));

            // The list already holds three bytes at this point, so this padding never adds
            // anything.
            if (response.Count < 1)
            {
                response.AddRange(new byte[1 - response.Count]);
            }

            return response;
        }

        /// <summary>
        /// Decodes a byte array into the members of an <see cref="DfuGetControlFlagsV1Response" />.
        /// </summary>
        /// <param name="bytes">Bytes representing this <see cref="DfuGetControlFlagsV1Response" />.</param>
        /// <param name="remainingBytes">Remaining bytes after the decode.</param>
        /// <returns>.</returns>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        public static (byte Length, byte Inhibit, byte Force) FromBytes(ArraySegment<byte> bytes,
                                                                        out ArraySegment<byte> remainingBytes)
        {
            // At least the length byte must be present before it can be read.
            if (bytes.Count < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes),
                                                      "Data contains less than the minimum number of bytes for DfuGetControlFlagsV1");
            }

            var length = bytes.Array[bytes.Offset];

            // Fewer bytes than the declared length plus its own byte means the device reply was
            // cut short, so this throws instead of zero-filling.
            if (bytes.Count < length + 1)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes),
                                                      "The aid returned insufficient data for DfuGetControlFlagsV1");
            }

            // A declared length of 0 passes the check above and makes the fields read as zero.
            var inhibit = (byte)(bytes.Count < 2 ? 0 : bytes.Array[bytes.Offset + 1]);

            var force = (byte)(bytes.Count < 3 ? 0 : bytes.Array[bytes.Offset + 2]);

            // Math.Max keeps the length byte itself consumed even when the length is zero.
            // Example: length 2 consumes 3 bytes.
            remainingBytes = bytes.Count > Math.Max(1, length + 1)
                                 ? bytes.Skip(Math.Max(1, length + 1))
                                 : PiccoloProtocolExtensions.EmptyByteArray;

            return (length, inhibit, force);
        }

        /// <inheritdoc />
        public override string ToString()
        {
            var sb = new StringBuilder("DfuGetControlFlagsV1Response(");
            sb.Append($"Length: {Length}");
            sb.Append($", Inhibit: {Inhibit}");
            sb.Append($", Force: {Force}");
            sb.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
            sb.Append(")");
            return sb.ToString();
        }

        /// <inheritdoc />
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
    }
}
