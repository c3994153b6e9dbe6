namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Logging;
    using PRINOZO.FCP.Protocols.Piccolo.Commands;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

    /// <summary>
    /// This command is used to request existing Records
    /// </summary>
    internal class InternalMmStartRecordsRequestV2Command : IInternalMmStartRecordsRequestV2Command, IIsSupportedCommand
    {
        /// <summary>
        /// Service byte cast to PiccoloServiceType when the command is built; the command and
        /// subcommand ids go into the argument bytes instead.
        /// </summary>
        public static byte ServiceId { get; } = 0x02;

        public static byte CmdId { get; } = 0x1B;

        public static byte SubcmdId { get; } = 0x0A;

        /// <summary>
        /// This is the bit index for capability values of this command.  i.e. when this bit is set in the capability 
        /// response, the IsSupported property will be true 
        /// </summary>
        public const int CapabilityBitIndex = 0x0A;

        /// <summary>
        /// Never assigned here, so every command built by this class passes false for the
        /// programming lock.
        /// </summary>
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// The IsSupported property provides an indicator whether or not the command is permitted to be used with the 
        /// AID associated with this instance of this command.  Support for each command is dependent upon the version 
        /// of AID which must have been upgraded already for the command to be usable. The AID also provides capability 
        /// responses which describes all the supported commands for the AID. When this method returns false, the 
        /// command will throw if it is sent.
        /// </summary>
        public bool IsSupported { get; }

        public InternalMmStartRecordsRequestV2Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // Fixed at construction, so a capability set that changes later does not affect this
            // instance.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// This command is used to request existing Records
        /// </summary>
        /// <param name="modalityIdentifier"></param>
        /// <param name="readFromSequence"></param>
        /// <param name="sendContinuousResponses"></param>
        /// <param name="startingSequenceNumber"></param>
        /// <param name="numberOfRecordsToRead"></param>
        /// <returns>The response of type InternalMmStartRecordsRequestV2Response</returns>
        public Task<IInternalMmStartRecordsRequestV2Response> StartRecordsRequestAsync(OperableModalityIdentifiers modalityIdentifier, bool readFromSequence, bool sendContinuousResponses, uint startingSequenceNumber, ushort numberOfRecordsToRead, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Building the command first means an unsupported command throws before anything is
            // logged or sent.
            var command = CreateCommand(modalityIdentifier, readFromSequence, sendContinuousResponses, startingSequenceNumber, numberOfRecordsToRead);
            _logger?.Debug($"Executing MmStartRecordsRequestV2(modalityIdentifier: OperableModalityIdentifiers.{modalityIdentifier}, readFromSequence: {readFromSequence}, sendContinuousResponses: {sendContinuousResponses}, startingSequenceNumber: {startingSequenceNumber}, numberOfRecordsToRead: {numberOfRecordsToRead})");
            return _commandProcessor.ExecuteCommandAsync<IInternalMmStartRecordsRequestV2Response>(command, cancellationToken);
        }

        /// <summary>
        /// Instance wrapper passed as the decoder delegate so replies are logged with this
        /// command's logger.
        /// </summary>
        private IInternalMmStartRecordsRequestV2Response ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }

        /// <summary>
        /// This command is used to request existing Records
        /// </summary>
        /// <param name="responseFromAid">The response from AID which contains the raw bytes of the response from the AID</param>
        /// <param name="remainingBytes">
        /// The array segment where remainingBytes will be deposited. When responseFromAid contains 
        /// extra bytes beyond the end of MmStartRecordsRequestV2's bytes, the remaining bytes may  
        /// be returned on this output parameter which could be passed to another command or message 
        /// parser that will know how to interpret the bytes.
        /// </param>
        /// <param name="logger">If the logger is supplied, the response message will be logged via this logger</param>
        /// <returns>The decoded response from the AID which is determined using ResponseFromAid as input</returns>
        public static IInternalMmStartRecordsRequestV2Response DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            // The response constructor throws on short or malformed data, so decoding failures
            // surface here as exceptions.
            var result = new InternalMmStartRecordsRequestV2Response(responseFromAid, out remainingBytes);
            if (null != logger)
            {
                logger?.Debug($"Decoded {result}");
            }
            
            return result;
        }

        /// <summary>
        /// This command is used to request existing Records
        /// </summary>
        /// <param name="modalityIdentifier"></param>
        /// <param name="readFromSequence"></param>
        /// <param name="sendContinuousResponses"></param>
        /// <param name="startingSequenceNumber"></param>
        /// <param name="numberOfRecordsToRead"></param>
        /// <returns>The command to pass to send via a command processor</returns>
        public IPiccoloCommand<IInternalMmStartRecordsRequestV2Response> CreateCommand(OperableModalityIdentifiers modalityIdentifier, bool readFromSequence, bool sendContinuousResponses, uint startingSequenceNumber, ushort numberOfRecordsToRead)
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }
            
            // Full-range bounds on uint and ushort can never fail; they act only as a uniform
            // guard call.
            startingSequenceNumber.ThrowIfOutOfBounds("startingSequenceNumber", uint.MinValue, uint.MaxValue);
            numberOfRecordsToRead.ThrowIfOutOfBounds("numberOfRecordsToRead", ushort.MinValue, ushort.MaxValue);
            
            _logger?.Debug($"Creating MmStartRecordsRequestV2(modalityIdentifier: OperableModalityIdentifiers.{modalityIdentifier}, readFromSequence: {readFromSequence}, sendContinuousResponses: {sendContinuousResponses}, startingSequenceNumber: {startingSequenceNumber}, numberOfRecordsToRead: {numberOfRecordsToRead})");

            return new ExtendedPacketizationPiccoloCommand<IInternalMmStartRecordsRequestV2Response>((PiccoloServiceType)ServiceId, ToBytes(modalityIdentifier, readFromSequence, sendContinuousResponses, startingSequenceNumber, numberOfRecordsToRead), _isProgrammingLockRequired, ResponseDecoder);
        }

        /// <summary>
        /// A method to encode an instance of this command into its byte encoding
        /// </summary>
        /// <param name="modalityIdentifier"></param>
        /// <param name="readFromSequence"></param>
        /// <param name="sendContinuousResponses"></param>
        /// <param name="startingSequenceNumber"></param>
        /// <param name="numberOfRecordsToRead"></param>
        /// <returns>A read-only list of bytes to place in the argument of the AID command</returns>
        public static IReadOnlyList<byte> ToBytes(OperableModalityIdentifiers modalityIdentifier, bool readFromSequence, bool sendContinuousResponses, uint startingSequenceNumber, ushort numberOfRecordsToRead)
        {
            var bytes = new List<byte>();

            // command id
            bytes.Add(CmdId);

            // subcommand id
            bytes.Add(SubcmdId);

            // length 
            byte lengthTmp = 8;
            // Length counts the bytes after the three-byte header: 1 modality + 1 options + 4
            // sequence + 2 count = 8.
            bytes.Add(lengthTmp);

            // modalityIdentifier
            bytes.AddRange(((int)modalityIdentifier).ToBigEndianBytes(1));

            // options
            byte optionsTmp = 0x00;
            // Bit 0 selects reading from a sequence number, bit 1 asks for continuous responses;
            // both set gives 0x03.
            if (readFromSequence) optionsTmp |= 0x01;
            if (sendContinuousResponses) optionsTmp |= 0x02;
            bytes.Add(optionsTmp);

            // startingSequenceNumber
            bytes.AddRange(startingSequenceNumber.ToBigEndianBytes(4));

            // numberOfRecordsToRead
            bytes.AddRange(numberOfRecordsToRead.ToBigEndianBytes(2));

            // Total encoding is always 11 bytes, e.g. 1B 0A 08 mm oo ss ss ss ss nn nn.
            return bytes;
        }

        /// <summary>
        /// A method to decode the request argument bytes of this command into its elements
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="remainingBytes"></param>
        /// <returns>
        /// A tuple with the following elements:
        /// Length
        /// ModalityIdentifier
        /// ReadFromSequence
        /// SendContinuousResponses
        /// StartingSequenceNumber
        /// NumberOfRecordsToRead
        /// </returns>
        public static (byte Length, OperableModalityIdentifiers ModalityIdentifier, bool ReadFromSequence, bool SendContinuousResponses, uint StartingSequenceNumber, ushort NumberOfRecordsToRead) FromBytes(
            ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // Reads the first three bytes without a count check, so fewer than three bytes throws
            // an index exception rather than a protocol exception.
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }
            
            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }
            
            // Only the low nibble of the length byte is kept, so the encoded 8 reads back as 8 but
            // lengths above 15 would wrap.
            var lengthTmp = (byte)(((bytes.Array[bytes.Offset + 2] & 0xF) >> 0) & 0xF);
            
            var modalityIdentifierTmp = (OperableModalityIdentifiers)(bytes.Count >= 4 ? (bytes.Array[bytes.Offset + 3] >> 0) & 0xFF : 0);
            
            var readFromSequenceTmp = bytes.Count >= 5 && ((bytes.Array[bytes.Offset + 4] >> 0) & 0x01) > 0;
            
            var sendContinuousResponsesTmp = bytes.Count >= 5 && ((bytes.Array[bytes.Offset + 4] >> 1) & 0x01) > 0;
            
            // Big-endian fields are read only when the whole field is present; a truncated field
            // decodes as zero.
            var startingSequenceNumberTmp = bytes.Count < 9 ? 0x0 : (uint)bytes.GetUInt32(5, true);
            
            var numberOfRecordsToReadTmp = bytes.Count < 11 ? (ushort)0x0 : (ushort)bytes.GetUInt16(9, true);
            
            // Anything past header plus length (3 + 8 = 11 bytes) is handed back for the next
            // parser.
            remainingBytes = bytes.Count > lengthTmp + 3 ? bytes.Skip(lengthTmp + 3) : PiccoloProtocolExtensions.EmptyByteArray;
            return (lengthTmp, modalityIdentifierTmp, readFromSequenceTmp, sendContinuousResponsesTmp, startingSequenceNumberTmp, numberOfRecordsToReadTmp);
        }
    }
}
