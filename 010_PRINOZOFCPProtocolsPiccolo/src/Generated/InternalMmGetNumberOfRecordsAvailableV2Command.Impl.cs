/*
 * Builds, sends and decodes the V2 record-count request, which carries the same modality,
 * all-records flag and starting sequence number as V1 but adds a length byte after the header.
 * GetNumberOfRecordsAvailableAsync calls CreateCommand, which refuses to build when the capability
 * was absent at construction. CreateCommand packs the body with ToBytes and attaches
 * ResponseDecoder. The command processor runs the command, and the decoder turns the reply into an
 * InternalMmGetNumberOfRecordsAvailableV2Response. FromBytes parses an encoded request back into
 * its fields and tolerates a body shorter than the full layout.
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
    internal partial class InternalMmGetNumberOfRecordsAvailableV2Command : IInternalMmGetNumberOfRecordsAvailableV2Command, IIsSupportedCommand
    {
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;
        /// <summary>
        /// Set once from the capability set; CreateCommand throws while it is false.
        /// </summary>
        public bool IsSupported { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="InternalMmGetNumberOfRecordsAvailableV2Command"/> class
        /// </summary>
        public InternalMmGetNumberOfRecordsAvailableV2Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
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
        public Task<IInternalMmGetNumberOfRecordsAvailableV2Response> GetNumberOfRecordsAvailableAsync(OperableModalityIdentifiers modalityIdentifier, bool allRecords, uint startingSequenceNumber)
        {
            // Building first means an unsupported command fails before the execute message is
            // logged.
            var command = CreateCommand(modalityIdentifier, allRecords, startingSequenceNumber);
            _logger?.Debug($"Executing MmGetNumberOfRecordsAvailableV2(modalityIdentifier: OperableModalityIdentifiers.{modalityIdentifier}, allRecords: {allRecords}, startingSequenceNumber: {startingSequenceNumber})");
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        /// <summary>
        /// Passed to the command as its decoder, so each reply is logged through this instance's
        /// logger.
        /// </summary>
        private IInternalMmGetNumberOfRecordsAvailableV2Response ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes) => DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);

        /// <summary>
        /// Can be used without an instance; with a null logger the decoded reply is not logged.
        /// </summary>
        public static IInternalMmGetNumberOfRecordsAvailableV2Response DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            var response = new InternalMmGetNumberOfRecordsAvailableV2Response(responseFromAid, out remainingBytes);
            logger?.Debug($"Decoded {response}");
            return response;
        }

        public IPiccoloCommand<IInternalMmGetNumberOfRecordsAvailableV2Response> CreateCommand(OperableModalityIdentifiers modalityIdentifier, bool allRecords, uint startingSequenceNumber)
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            startingSequenceNumber.ThrowIfOutOfBounds(nameof(startingSequenceNumber), 0, 4294967295);
            _logger?.Debug($"Creating MmGetNumberOfRecordsAvailableV2(modalityIdentifier: OperableModalityIdentifiers.{modalityIdentifier}, allRecords: {allRecords}, startingSequenceNumber: {startingSequenceNumber})");
            // Arguments go in the order service type, body, lock flag, decoder, and the service
            // byte is cast to the service type enum.
            return new ExtendedPacketizationPiccoloCommand<IInternalMmGetNumberOfRecordsAvailableV2Response>(
                (PiccoloServiceType)ServiceId,
                ToBytes(
                    modalityIdentifier,
                    allRecords,
                    startingSequenceNumber
                ),
                _isProgrammingLockRequired,
                (ExtendedPacketizationPiccoloCommand<IInternalMmGetNumberOfRecordsAvailableV2Response>.ResponseDecoder)ResponseDecoder);
        }

        public static IReadOnlyList<byte> ToBytes(OperableModalityIdentifiers modalityIdentifier, bool allRecords, uint startingSequenceNumber)
        {
            // The header bytes are the command byte and CapabilityBitIndex, which doubles as the
            // subcommand that FromBytes checks against SubcmdId.
            var bytes = new List<byte> { CmdId, CapabilityBitIndex };
            // The length counts the payload after it: 1 modality byte, 1 flags byte and 4 sequence
            // bytes, so the whole request is 9 bytes. Example: modality value 3, allRecords false
            // and sequence 1 give 1B 0D 06 03 00 00 00 00 01.
            const byte Length = 6;
            bytes.Add(Length);
            bytes.AddRange(((int)modalityIdentifier).ToBigEndianBytes(1));   // modalityIdentifier const 1 bytes @ index 0 
            // Only bit 0 of this byte carries allRecords.
            var trimFlags1 = new byte();
            if (allRecords)
            {
                trimFlags1 |= 1;
            }
            bytes.Add(trimFlags1);
            bytes.AddRange(startingSequenceNumber.ToBigEndianBytes(4));   // startingSequenceNumber const 4 bytes @ index 2 

            return bytes;
        }
        public static (byte Length, OperableModalityIdentifiers ModalityIdentifier, bool AllRecords, uint StartingSequenceNumber) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // A mismatched command or subcommand byte throws before any field is read.
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }

            // The declared length, not the real data size, decides where this request ends.
            byte Length = bytes.Array[bytes.Offset + 2];

            // Each payload field falls back to its default when the data stops before it: modality
            // is 0 below 4 bytes, allRecords is false below 5, and the sequence number is 0 below
            // 9.
            byte index0 = bytes.Count >= 4 ? bytes.Array[bytes.Offset + 3] : (byte)0;
            bool allRecords = bytes.Count >= 5 && (bytes.Array[bytes.Offset + 4] & 1) != 0;
            uint startingSequenceNumber = bytes.Count < 9 ? default : bytes.GetUInt32(5);
            // The request spans the three header bytes plus the declared length. With length 6 and
            // 10 bytes of input, the last byte is returned, while exactly 9 bytes leave the shared
            // empty array.
            remainingBytes = bytes.Count > Length + 3 ? bytes.Skip(Length + 3) : PiccoloProtocolExtensions.EmptyByteArray;
            return (Length, (OperableModalityIdentifiers)index0, allRecords, startingSequenceNumber);
        }
    }
}
