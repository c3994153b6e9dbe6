/*
 * Requests information about one modality, named by an OperableModalityIdentifiers value, and
 * decodes the reply into an IMmGetModalityInformationV1Response. GetModalityInformationAsync
 * builds the three-byte request with CreateCommand, which throws when the capability is absent,
 * and hands it to the command processor with ResponseDecoder attached. The decoder forwards to the
 * static DecodeResponseFromAid, which builds and logs the response object. FromBytes reverses
 * ToBytes by checking the two identifiers and returning the modality.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Serialization;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using NotNullAttribute = System.Diagnostics.CodeAnalysis.NotNullAttribute;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal  class MmGetModalityInformationV1Command : IMmGetModalityInformationV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// IsSupported is true only when the constructor's capability set contains this index.
        /// </summary>
        public const int CapabilityBitIndex = 6;
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public MmGetModalityInformationV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;

            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        public bool IsSupported { get; }

        public Task<IMmGetModalityInformationV1Response> GetModalityInformationAsync(OperableModalityIdentifiers modalityIdentifier)
        {
            var command = CreateCommand(modalityIdentifier);

            // The modality is logged with its enum type name as a prefix, for example
            // OperableModalityIdentifiers.X.
            _logger?.Debug($"Executing MmGetModalityInformationV1(modalityIdentifier: {nameof(OperableModalityIdentifiers)}.{modalityIdentifier})");

            return _commandProcessor.ExecuteCommandAsync(command);
        }

        /// <summary>
        /// This bound method is passed to the command in CreateCommand so that decoding logs
        /// through this object's logger.
        /// </summary>
        private IMmGetModalityInformationV1Response ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }

        /// <summary>
        /// Because it is static, a reply can be decoded without a command instance; the logger is
        /// optional.
        /// </summary>
        public static IMmGetModalityInformationV1Response DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            var decodedResponse = new MmGetModalityInformationV1Response(responseFromAid, out remainingBytes);

            logger?.Debug($"Decoded {decodedResponse}");

            return decodedResponse;
        }

        public IPiccoloCommand<IMmGetModalityInformationV1Response> CreateCommand(OperableModalityIdentifiers modalityIdentifier)
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            _logger?.Debug($"Creating MmGetModalityInformationV1(modalityIdentifier: {nameof(OperableModalityIdentifiers)}.{modalityIdentifier})");

            return new ExtendedPacketizationPiccoloCommand<IMmGetModalityInformationV1Response>((PiccoloServiceType)ServiceId, ToBytes(modalityIdentifier), _isProgrammingLockRequired, ResponseDecoder);
        }

        public static byte ServiceId => 2;

        public static byte CmdId => 27;

        public static byte SubcmdId => 6;

        public static IReadOnlyList<byte> ToBytes(OperableModalityIdentifiers modalityIdentifier)
        {
            var bytes = new List<byte>
                        {
                            CmdId,
                            SubcmdId
                        };
            // The enum's integer value follows the two identifiers and is written with a width
            // argument of 1.
            bytes.AddRange(((int)modalityIdentifier).ToBigEndianBytes(1));

            return bytes;
        }

        public static OperableModalityIdentifiers FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }
            if (bytes.Array[bytes.Offset+1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }

            // The third byte is cast straight back to the enum, with no check against its defined
            // members.
            var modalityIdentifierByte = bytes.Array[bytes.Offset+2];

            // Bytes after the three-byte request form the remainder, and exactly three bytes yield
            // the shared empty array.
            remainingBytes = bytes.Count > 3
                ? bytes.Skip(3)
                : PiccoloProtocolExtensions.EmptyByteArray;
                
            return (OperableModalityIdentifiers)modalityIdentifierByte;

        }
    }
}
