/*
 * Builds, sends and decodes the V1 request that asks for a record count for one modality.
 * GetNumberOfRecordsAvailableAsync goes through CreateCommand, which checks the capability flag
 * set in the constructor and packs the arguments with ToBytes into an
 * ExtendedPacketizationPiccoloCommand. The command processor then executes it and hands the reply
 * to ResponseDecoder, which builds the response object. FromBytes reverses ToBytes for an already
 * encoded request. The encoding and decoding members are static, so they need no processor or
 * capability set.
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
    internal partial class InternalMmGetNumberOfRecordsAvailableV1Command : IInternalMmGetNumberOfRecordsAvailableV1Command, IIsSupportedCommand
    {
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;
        /// <summary>
        /// True only when the capability set passed to the constructor holds CapabilityBitIndex. It
        /// is fixed for the instance's lifetime, and CreateCommand refuses to build anything while
        /// it is false.
        /// </summary>
        public bool IsSupported { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="InternalMmGetNumberOfRecordsAvailableV1Command"/> class
        /// </summary>
        public InternalMmGetNumberOfRecordsAvailableV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// Gets the number of records available.
        /// </summary>
        /// <param name="modalityIdentifier">The modality identifier.</param>
        /// <param name="allRecords">if set to <c>true</c> [all records].</param>
        /// <param name="startingSequenceNumber">The starting sequence number.</param>
        /// <returns>The response</returns>
        public Task<IInternalMmGetNumberOfRecordsAvailableV1Response> GetNumberOfRecordsAvailableAsync(OperableModalityIdentifiers modalityIdentifier, bool allRecords, uint startingSequenceNumber)
        {
            // CreateCommand runs first, so an unsupported command throws here before anything is
            // logged or sent.
            var command = CreateCommand(modalityIdentifier, allRecords, startingSequenceNumber);
            _logger?.Debug($"Executing MmGetNumberOfRecordsAvailableV1(modalityIdentifier: OperableModalityIdentifiers.{modalityIdentifier}, allRecords: {allRecords}, startingSequenceNumber: {startingSequenceNumber})");
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        /// <summary>
        /// Instance wrapper passed as the command's decoder, so each reply is decoded with this
        /// command's logger. remainingBytes carries any bytes past this response back to the
        /// caller.
        /// </summary>
        private IInternalMmGetNumberOfRecordsAvailableV1Response ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes) => DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);

        /// <summary>
        /// Static so a reply can be decoded without a command instance; with a null logger nothing
        /// is logged.
        /// </summary>
        public static IInternalMmGetNumberOfRecordsAvailableV1Response DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            var response = new InternalMmGetNumberOfRecordsAvailableV1Response(responseFromAid, out remainingBytes);
            logger?.Debug($"Decoded {response}");
            return response;
        }

        public IPiccoloCommand<IInternalMmGetNumberOfRecordsAvailableV1Response> CreateCommand(OperableModalityIdentifiers modalityIdentifier, bool allRecords, uint startingSequenceNumber)
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            startingSequenceNumber.ThrowIfOutOfBounds(nameof(startingSequenceNumber), 0, 4294967295);
            _logger?.Debug($"Creating MmGetNumberOfRecordsAvailableV1(modalityIdentifier: OperableModalityIdentifiers.{modalityIdentifier}, allRecords: {allRecords}, startingSequenceNumber: {startingSequenceNumber})");
            // The service byte comes first as the command's service type, then the packed body,
            // then the lock flag from the partial class. The decoder delegate is cast explicitly
            // to the command's ResponseDecoder type.
            return new ExtendedPacketizationPiccoloCommand<IInternalMmGetNumberOfRecordsAvailableV1Response>(
                (PiccoloServiceType)ServiceId,
                ToBytes(
                    modalityIdentifier,
                    allRecords,
                    startingSequenceNumber
                ),
                _isProgrammingLockRequired,
                (ExtendedPacketizationPiccoloCommand<IInternalMmGetNumberOfRecordsAvailableV1Response>.ResponseDecoder)ResponseDecoder);
        }

        public static IReadOnlyList<byte> ToBytes(OperableModalityIdentifiers modalityIdentifier, bool allRecords, uint startingSequenceNumber)
        {
            // The V1 layout has no length byte: the command byte and the subcommand
            // (CapabilityBitIndex, which equals SubcmdId) are followed directly by the payload, so
            // the result is 8 bytes for any arguments. Example: a modality with numeric value 3,
            // allRecords true and sequence number 258 give 1B 07 03 01 00 00 01 02.
            var bytes = new List<byte> { CmdId, CapabilityBitIndex };

            bytes.AddRange(((int)modalityIdentifier).ToBigEndianBytes(1));   // modalityIdentifier const 1 bytes @ index 0 
            // Only bit 0 of the flags byte is used. It is set when allRecords is true, and every
            // other bit stays 0.
            var trimFlags1 = new byte();
            if (allRecords)
            {
                trimFlags1 |= 1;
            }
            bytes.Add(trimFlags1);
            bytes.AddRange(startingSequenceNumber.ToBigEndianBytes(4));   // startingSequenceNumber const 4 bytes @ index 2 

            return bytes;
        }
        public static (OperableModalityIdentifiers ModalityIdentifier, bool AllRecords, uint StartingSequenceNumber) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // The header is checked before any field is read, so a request for a different command
            // or subcommand throws instead of being misparsed.
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }

            // Fields are read at the fixed positions ToBytes writes them: modality at 2, flags at
            // 3 where only bit 0 is tested, and the sequence number from 4.
            int index = bytes.Array[bytes.Offset + 2];
            bool allRecords = (bytes.Array[bytes.Offset + 3] & 1) != 0;
            uint startingSequenceNumber = bytes.GetUInt32(4);
            // Anything after the 8 bytes of this request is handed back as remainingBytes. An
            // input of exactly 8 bytes leaves the shared empty array.
            remainingBytes = bytes.Count > 8 ? bytes.Skip(8) : PiccoloProtocolExtensions.EmptyByteArray;
            return ((OperableModalityIdentifiers)index, allRecords, startingSequenceNumber);
        }
    }
}
