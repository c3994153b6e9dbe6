/*
 * Builds, encodes and decodes the service 0x02 request that asks the peer for a 16-bit CRC over a
 * byte range given by a 24-bit length and a 24-bit offset. CheckFileAsync calls CreateCommand,
 * which checks support and bounds, serialises the arguments with ToBytes and hands ResponseDecoder
 * to the command so the processor can turn the reply into the CRC. ToBytes and FromBytes are
 * inverse static helpers over the same seven-byte layout, and DecodeResponseFromAid can also be
 * called without an instance.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Logging;
    using PRINOZO.FCP.Protocols.Piccolo.Commands;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

    using static PRINOZO.Common.Logging.ExtendCategorizedLogger;

    /// <summary>
    /// Afs: Check file
    /// </summary>
    /// <remarks>
    /// Performs a CRC calc over the specified region in a file
    /// The region is defined by the O (offset) and L (length) parameters
    /// </remarks>
    internal class AfsCheckFileV1Command : IAfsCheckFileV1Command
    {
        /// <summary>
        /// The capability bit index that is provided in the GetCapability command that indicates this command is supported
        /// </summary>
        public const int CapabilityBitIndex = 15;
        public static byte ServiceId { get; } = 0x02;
        /// <summary>
        /// Written as the first payload byte by ToBytes and compared against that byte by
        /// FromBytes.
        /// </summary>
        public static byte CmdId { get; } = 0x2F;

        /// <summary>
        /// Gets a value indicating if the command is supported by the peer's application protocol version.
        /// </summary>
        public bool IsSupported { get; }

        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;
        /// <summary>
        /// Always true here, and passed unchanged to every command this class creates.
        /// </summary>
        private readonly bool _isProgrammingLockRequired = true;

        public AfsCheckFileV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // Evaluated once in the constructor, so later changes to the capabilities set do not
            // change IsSupported.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// Arguments are length then offset, the same order they take on the wire; a support or
        /// bounds failure in CreateCommand throws before the processor is called.
        /// </summary>
        public Task<ushort> CheckFileAsync(uint length, uint offset)
        {
            IPiccoloCommand<ushort> command = CreateCommand(length, offset);
            _logger?.Debug($"Executing AfsCheckFileV1(length: {length}, offset: {offset})");
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        private ushort ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            // Instance wrapper passed as the decoder delegate so the static decoder logs through
            // this command's logger.
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }

        public static ushort DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            if (responseFromAid.Count < 2)
            {
                throw new ArgumentOutOfRangeException(nameof(responseFromAid), $"The aid returned insufficient data in response to AfsCheckFileV1");
            }

            if (responseFromAid.Count < 2)
            {
                throw new ArgumentOutOfRangeException(nameof(responseFromAid), $"Data contains less than the minimum number of bytes for AfsCheckFileV1");
            }

            // The CRC comes from the first two bytes of the reply.
            var crc = responseFromAid.GetUInt16(0, true);
            logger?.Debug($"Decoded AfsCheckFileV1Response(crc: {crc})");
            // Anything past the two CRC bytes is handed back to the caller; a reply of exactly two
            // bytes yields the shared empty segment.
            remainingBytes = (responseFromAid.Count > 2) ? responseFromAid.Skip(2) : PiccoloProtocolExtensions.EmptyByteArray;
            return crc;
        }

        public IPiccoloCommand<ushort> CreateCommand(uint length, uint offset)
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            // Both values must fit the three bytes ToBytes writes for each, so 0 to 16,777,215 are
            // accepted and 16,777,216 throws.
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(length, nameof(length), 0U, 0xFFFFFFU);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(offset, nameof(offset), 0U, 0xFFFFFFU);

            _logger?.Debug($"Creating AfsCheckFileV1(length: {length}, offset: {offset})");

            return new ExtendedPacketizationPiccoloCommand<ushort>(
                (PiccoloServiceType)ServiceId,
                ToBytes(length, offset),
                _isProgrammingLockRequired,
                ResponseDecoder);
        }

        public static IReadOnlyList<byte> ToBytes(uint length, uint offset)
        {
            var bytes = new List<byte>
            {
                CmdId,

                // arguments
            };

            // Seven bytes in all: for length 256 and offset 16 the payload is 2F 00 01 00 00 00
            // 10.
            bytes.AddRange(length.ToBigEndianBytes(3));
            bytes.AddRange(offset.ToBigEndianBytes(3));
            return bytes;
        }

        public static (uint length, uint offset) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // The command byte is read straight from the underlying array at the segment's start,
            // so the segment must begin at the CmdId.
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            uint length;
            uint offset;

            // arguments
            length = bytes.GetUInt24(1, true);
            offset = bytes.GetUInt24(4, true);

            // Length sits at bytes 1 to 3 and offset at bytes 4 to 6; bytes after the seventh are
            // returned as the remainder.
            remainingBytes = bytes.Count > 7 ? bytes.Skip(7) : PiccoloProtocolExtensions.EmptyByteArray;
            return (length, offset);
        }
    }
}
