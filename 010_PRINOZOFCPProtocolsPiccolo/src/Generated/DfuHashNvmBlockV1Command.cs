/*
 * Builds and runs the Piccolo command that asks for a 32-bit hash over a block of memory, given a
 * space id, a length and an address. The constructor decides support once, from
 * CapabilityBitIndex. CreateCommand throws when the command is unsupported, checks that length is
 * at least 16, and then builds an eleven-byte payload. The instance ResponseDecoder passes the
 * reply to the static DecodeResponseFromAid, which reads the hash from the first four bytes and
 * returns the rest as remainingBytes. FromBytes parses a request payload back into its three
 * arguments.
 */
using System;
using System.Collections.Generic;

using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class DfuHashNvmBlockV1Command : IDfuHashNvmBlockV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// Checked as a member of the capabilities set given to the constructor: the set must
        /// contain 11.
        /// </summary>
        public const Int32 CapabilityBitIndex = 11;

        private readonly Boolean _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public Boolean IsSupported { get; }

        public static Byte ServiceId { get; } = 2;
        public static Byte CmdId { get; } = 26;
        public static Byte SubcmdId { get; } = 10;

        public DfuHashNvmBlockV1Command(IPiccoloCommandProcessor commandProcessor, ISet<Int32> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// DfuHashNvmBlockV1
        /// </summary>
        public System.Threading.Tasks.Task<UInt32> HashNvmBlockAsync(DfuNvmBlockTargetIdsV1 spaceId, UInt32 length, UInt32 address)
        {
            // Validation runs first, so an unsupported command or a length below 16 throws
            // synchronously here, before the processor sees anything.
            var command = CreateCommand(spaceId, length, address);
        
            _logger?.Debug($"Executing DfuHashNvmBlockV1(spaceId: DfuNvmBlockTargetIdsV1.{spaceId}, length: {length}, address: {address})");
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        /// <summary>
        /// The instance decoder passes the instance logger into the static decoder, which can also
        /// be called on its own.
        /// </summary>
        private UInt32 ResponseDecoder(ArraySegment<Byte> responseFromAid, out ArraySegment<Byte> remainingBytes) => DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);

        public static UInt32 DecodeResponseFromAid(ArraySegment<Byte> responseFromAid, out ArraySegment<Byte> remainingBytes, ICategorizedLogger logger = null)
        {
            // A reply shorter than four bytes throws ArgumentOutOfRangeException, because the hash
            // fills exactly four bytes.
            if(responseFromAid.Count < 4)
            {
                throw new ArgumentOutOfRangeException(nameof(responseFromAid), "The aid returned insufficient data in response to DfuHashNvmBlockV1");
            }
            if (responseFromAid.Count < 4)
            {
                throw new ArgumentOutOfRangeException(nameof(responseFromAid), "Data contains less than the minimum number of bytes for DfuHashNvmBlockV1");
            }
            // GetUInt32(0) takes the hash from the first four bytes of the segment.
            UInt32 hash = responseFromAid.GetUInt32(0);
            logger?.Debug($"Decoded DfuHashNvmBlockV1Response(hash: {hash})");
            // A reply of exactly four bytes yields the shared empty array; longer replies hand
            // back everything from byte 4 onward.
            remainingBytes = responseFromAid.Count > 4 ? responseFromAid.Skip(4) : PiccoloProtocolExtensions.EmptyByteArray;
            return hash;
        }

        public IPiccoloCommand<UInt32> CreateCommand(DfuNvmBlockTargetIdsV1 spaceId, UInt32 length, UInt32 address)
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }
            // A length below 16 throws; the upper bound is uint.MaxValue, so every larger value
            // passes.
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(length, nameof(length), 16u, uint.MaxValue);
            // The bounds cover the whole UInt32 range, so this check passes for any address.
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(address, nameof(address), 0u, uint.MaxValue);
            
            _logger?.Debug($"Creating DfuHashNvmBlockV1(spaceId: DfuNvmBlockTargetIdsV1.{spaceId}, length: {length}, address: {address})");
            return new ExtendedPacketizationPiccoloCommand<UInt32>(
                (PiccoloServiceType) ServiceId,
                ToBytes(spaceId, length, address),
                _isProgrammingLockRequired,
                ResponseDecoder
            );
        }

        /// <summary>
        /// Convert this into a byte array for sending
        /// </summary>
        /// <param name="spaceId">The identifier for the block of memory.</param>
        /// <param name="length">The length of memory to be hashed. Must be at least 16 bytes.</param>
        /// <param name="address">The location to perform the hash from.</param>
        /// <returns>The byte array little representing the packet to be sent over the AID</returns>
        public static IReadOnlyList<Byte> ToBytes(DfuNvmBlockTargetIdsV1 spaceId, UInt32 length, UInt32 address)
        {
            // Payload layout: CmdId 26, SubcmdId 10, one spaceId byte, then length and address as
            // four big-endian bytes each, eleven bytes in all. For example, a length of 16 is
            // written as 00 00 00 10.
            var byteArray = new List<Byte>()
            {
                26,	10,
            };
            
            byteArray.AddRange(((int)spaceId).ToBigEndianBytes(1));
            byteArray.AddRange(length.ToBigEndianBytes(4));
            byteArray.AddRange(address.ToBigEndianBytes(4));
            
            return byteArray;
        }

        public static (DfuNvmBlockTargetIdsV1,UInt32,UInt32) FromBytes(ArraySegment<Byte> bytes, out ArraySegment<Byte> remainingBytes)
        {
            // The reads index the underlying array at fixed offsets up to 10, so the segment must
            // hold at least eleven bytes.
            if (bytes.Array[bytes.Offset + 0] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }
            Byte byte2 = bytes.Array[bytes.Offset + 2];
            // Offsets 3 and 7 follow the ToBytes layout: two id bytes and one spaceId byte come
            // first, then four bytes of length.
            UInt32 uint4 = bytes.GetUInt32(3);
            UInt32 uint8 = bytes.GetUInt32(7);

            // Anything beyond the eleven-byte payload is returned for further parsing.
            remainingBytes = bytes.Count > 11 ? bytes.Skip(11) : PiccoloProtocolExtensions.EmptyByteArray; ;

            return ((DfuNvmBlockTargetIdsV1)byte2, uint4, uint8);
        }
    }
}
