/*
 * Builds and sends a command that carries a single index byte and expects no response payload.
 * DeleteAccessoryAsync calls CreateCommand, which throws unless capability 11 was present at
 * construction. The command processor then executes the four-byte packet from ToBytes. FromBytes
 * parses such a packet back into its index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class RfDeleteAccessoryV1Command : IRfDeleteAccessoryV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// Capability index checked once in the constructor to set IsSupported.
        /// </summary>
        public const Int32 CapabilityBitIndex = 11;

        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;

        private readonly ICategorizedLogger _logger;

        public bool IsSupported { get; }

        public RfDeleteAccessoryV1Command(IPiccoloCommandProcessor commandProcessor, ISet<Int32> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;

            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        public Task DeleteAccessoryAsync(Byte index)
        {
            // Validation in CreateCommand runs before anything is logged or sent.
            var command = CreateCommand(index);

            _logger?.Debug($"Executing RfDeleteAccessoryV1(index: {index})");

            return _commandProcessor.ExecuteCommandAsync<INullResponse>(command);
        }

        public IPiccoloCommand<INullResponse> CreateCommand(Byte index)
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            // The bounds 0 to 255 span the whole Byte range, so this check never throws.
            index.ThrowIfOutOfBounds(nameof(index), (Byte)0, (Byte)255);

            _logger?.Debug($"Creating RfDeleteAccessoryV1(index: {index})");

            // Uses the null-response command type, so no decoder is supplied and the returned task
            // carries no value.
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId,
                ToBytes(index),
                _isProgrammingLockRequired);
        }

        /// <summary>
        /// The packet is command 19, subcommand 11, length 1 and the index; for example, index 5
        /// gives 13 0B 01 05.
        /// </summary>
        public static IReadOnlyList<Byte> ToBytes(Byte index)
        {
            var byteList = new List<Byte>
            {
                19,
                11
            };

            var length = (Byte)1;

            byteList.Add(length);

            byteList.AddRange(index.ToBigEndianBytes(1));

            return byteList;
        }

        public static Byte FromBytes(ArraySegment<Byte> bytes, out ArraySegment<Byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }

            // Only the low four bits of the length byte are used when locating trailing data after
            // length + 3.
            var remainingParamLen = (Byte)(bytes.Array[bytes.Offset + 2] & (Byte)0xf);

            // A three-byte buffer decodes to index 0.
            var index = bytes.Count < 4 ? (Byte)0x0 : bytes.Array[bytes.Offset + 3];

            remainingBytes = bytes.Count > remainingParamLen + 3
                ? bytes.Skip(remainingParamLen + 3)
                : PiccoloProtocolExtensions.EmptyByteArray;

            return index;
        }

        public static Byte ServiceId { get; } = 2;
        public static Byte CmdId { get; } = 19;

        public static Byte SubcmdId { get; } = 11;
    }
}
