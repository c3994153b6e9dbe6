/*
 * Builds, sends and decodes the V2 request for one modality's information, whose reply gives a
 * return code, a sampling type and a sampling rate. GetModalityInformationAsync goes through
 * CreateCommand, which throws unless the constructor found the capability bit. CreateCommand
 * encodes the single modality argument with ToBytes and attaches ResponseDecoder, so the command
 * processor can turn the reply into a MmGetModalityInformationV2Response. FromBytes reads an
 * encoded request back and leaves any bytes past its declared length for the caller.
 */
using PRINOZO.Common.Logging;
using System;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal partial class MmGetModalityInformationV2Command : IMmGetModalityInformationV2Command, IIsSupportedCommand
    {
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;
        /// <summary>
        /// Fixed at construction from the capability set; false makes CreateCommand throw.
        /// </summary>
        public bool IsSupported { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="MmGetModalityInformationV2Command"/> class
        /// </summary>
        public MmGetModalityInformationV2Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// Gets the modality information.
        /// </summary>
        /// <param name="modalityIdentifier">The modality identifier.</param>
        /// <returns>The response</returns>
        public Task<IMmGetModalityInformationV2Response> GetModalityInformationAsync(OperableModalityIdentifiers modalityIdentifier)
        {
            // An unsupported command throws here, before the execute message is logged or anything
            // reaches the processor.
            var command = CreateCommand(modalityIdentifier);
            _logger?.Debug($"Executing MmGetModalityInformationV2(modalityIdentifier: OperableModalityIdentifiers.{modalityIdentifier})");
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        /// <summary>
        /// Binds this instance's logger into the decoder that the command carries.
        /// </summary>
        private IMmGetModalityInformationV2Response ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes) => DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);

        /// <summary>
        /// Static, so replies can be decoded without a processor; a null logger skips the debug
        /// line.
        /// </summary>
        public static IMmGetModalityInformationV2Response DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            var response = new MmGetModalityInformationV2Response(responseFromAid, out remainingBytes);
            logger?.Debug($"Decoded {response}");
            return response;
        }

        public IPiccoloCommand<IMmGetModalityInformationV2Response> CreateCommand(OperableModalityIdentifiers modalityIdentifier)
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            _logger?.Debug($"Creating MmGetModalityInformationV2(modalityIdentifier: OperableModalityIdentifiers.{modalityIdentifier})");
            // The command gets the service type, the encoded body, the lock flag and the decoder,
            // in that order.
            return new ExtendedPacketizationPiccoloCommand<IMmGetModalityInformationV2Response>(
                (PiccoloServiceType)ServiceId,
                ToBytes(
                    modalityIdentifier
                ),
                _isProgrammingLockRequired,
                (ExtendedPacketizationPiccoloCommand<IMmGetModalityInformationV2Response>.ResponseDecoder)ResponseDecoder);
        }

        public static IReadOnlyList<byte> ToBytes(OperableModalityIdentifiers modalityIdentifier)
        {
            // The header pairs the command byte with CapabilityBitIndex, which equals SubcmdId, so
            // FromBytes accepts what ToBytes writes.
            var bytes = new List<byte> { CmdId, CapabilityBitIndex };
            // One payload byte follows, so the request is always 4 bytes. Example: a modality with
            // numeric value 2 gives 1B 0C 01 02.
            const byte Length = 1;
            bytes.Add(Length);
            bytes.AddRange(((int)modalityIdentifier).ToBigEndianBytes(1));   // modalityIdentifier const 1 bytes @ index 0 

            return bytes;
        }
        public static OperableModalityIdentifiers FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }

            // The declared length, not the data size, marks where the request ends.
            int Length = bytes.Array[bytes.Offset + 2];

            // With fewer than 4 bytes the modality falls back to 0 instead of throwing.
            byte indexB1 = bytes.Count >= 4 ? bytes.Array[bytes.Offset + 3] : (byte)0;
            // Three header bytes plus the declared length are consumed. With length 1, a 6-byte
            // input returns its last 2 bytes and a 4-byte input returns the shared empty array.
            remainingBytes = bytes.Count > Length + 3 ? bytes.Skip(Length + 3) : PiccoloProtocolExtensions.EmptyByteArray;
            return (OperableModalityIdentifiers)indexB1;
        }
    }
}
