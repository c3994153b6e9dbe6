/*
 * Builds, serializes and parses the request that asks the device to start sending stored data
 * records for one modality. The constructor decides once, from the capability set, whether the
 * command is available. CreateCommand refuses to build it otherwise, and StartRecordsRequestAsync
 * goes through CreateCommand before handing the packet to the shared command processor. ToBytes
 * produces a ten-byte payload and FromBytes reads the same layout back, so the two must change
 * together.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>Perform Historical Data Retrieval File Request</summary>
    internal class InternalMmStartRecordsRequestV1Command : IInternalMmStartRecordsRequestV1Command
    {
        /// <summary>
        /// Bit number looked up in the capabilities set passed to the constructor; if the set does
        /// not contain 8, IsSupported stays false.
        /// </summary>
        public const int CapabilityBitIndex = 8;
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// Cast to PiccoloServiceType when the packet is built, whereas CmdId and SubcmdId below
        /// are written as the first two payload bytes and are the first things checked when
        /// parsing.
        /// </summary>
        public static byte ServiceId { get; } = 0x02;
        public static byte CmdId { get; } = 0x1B;
        public static byte SubcmdId { get; } = 0x08;

        public bool IsSupported { get; }


        public InternalMmStartRecordsRequestV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // Evaluated only here, so a later change to the capabilities set does not affect an
            // instance that already exists.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        
        /// <summary>MM_START_RECORDS_REQUEST_V1, 1BH 08H</summary>
        /// <param name="modalityIdentifier">Modality Identifier</param>
        /// <param name="readFromSequence">Read From Sequence Number (True = From Sequence Number, False = From End)</param>
        /// <param name="sendContinuousResponses">Send Continuous Responses (True = Send Responses Continuously)</param>
        /// <param name="startingSequenceNumber">Starting Sequence Number (Incrementing Value Used as Index for Data Records Stored in NV Memory (true))</param>
        /// <param name="numberOfRecordsToRead">Number of Records (Limit) to Read</param>
        public Task StartRecordsRequestAsync(OperableModalityIdentifiers modalityIdentifier, bool readFromSequence, bool sendContinuousResponses, uint startingSequenceNumber, ushort numberOfRecordsToRead)
        {
            // Building first means an unsupported command throws before anything is logged or
            // sent.
            var command = CreateCommand(modalityIdentifier, readFromSequence, sendContinuousResponses, startingSequenceNumber, numberOfRecordsToRead);
            _logger?.Debug($"Executing MmStartRecordsRequestV1(modalityIdentifier: OperableModalityIdentifiers.{modalityIdentifier}, readFromSequence: {readFromSequence}, sendContinuousResponses: {sendContinuousResponses}, startingSequenceNumber: {startingSequenceNumber}, numberOfRecordsToRead: {numberOfRecordsToRead})");
            // The returned task is the processor's own and carries no response data, in line with
            // the INullResponse command type.
            return _commandProcessor.ExecuteCommandAsync(command);
        }
        
        /// <summary>MM_START_RECORDS_REQUEST_V1, 1BH 08H</summary>
        /// <param name="modalityIdentifier">Modality Identifier</param>
        /// <param name="readFromSequence">Read From Sequence Number (True = From Sequence Number, False = From End)</param>
        /// <param name="sendContinuousResponses">Send Continuous Responses (True = Send Responses Continuously)</param>
        /// <param name="startingSequenceNumber">Starting Sequence Number (Incrementing Value Used as Index for Data Records Stored in NV Memory (true))</param>
        /// <param name="numberOfRecordsToRead">Number of Records (Limit) to Read</param>
        public IPiccoloCommand<INullResponse> CreateCommand(OperableModalityIdentifiers modalityIdentifier, bool readFromSequence, bool sendContinuousResponses, uint startingSequenceNumber, ushort numberOfRecordsToRead)
        {
            // Placed before logging and byte building, so nothing is created or logged for a
            // device without capability bit 8.
            if (!IsSupported) throw new PiccoloProtocolCommandException("Command not supported");
            startingSequenceNumber.ThrowIfOutOfBounds(nameof(startingSequenceNumber), 0, UInt32.MaxValue);
            numberOfRecordsToRead.ThrowIfOutOfBounds(nameof(numberOfRecordsToRead), 0, UInt16.MaxValue);
            _logger?.Debug($"Creating MmStartRecordsRequestV1(modalityIdentifier: OperableModalityIdentifiers.{modalityIdentifier}, readFromSequence: {readFromSequence}, sendContinuousResponses: {sendContinuousResponses}, startingSequenceNumber: {startingSequenceNumber}, numberOfRecordsToRead: {numberOfRecordsToRead})");
            // The payload from ToBytes is wrapped together with the service type and this
            // instance's programming-lock flag.
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(modalityIdentifier, readFromSequence, sendContinuousResponses, startingSequenceNumber, numberOfRecordsToRead), _isProgrammingLockRequired);
        }
        
        /// <summary>
        /// Payload layout: command id, subcommand id, one modality byte, one flag byte, a four-byte
        /// big-endian starting sequence number and a two-byte big-endian record count, ten bytes in
        /// all. For example, readFromSequence true, sendContinuousResponses false, start 5 and
        /// count 3 give 1B 08, the modality byte, 01, 00 00 00 05, 00 03.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(OperableModalityIdentifiers modalityIdentifier, Boolean readFromSequence, Boolean sendContinuousResponses, UInt32 startingSequenceNumber, UInt16 numberOfRecordsToRead)
        {
            var response = new List<byte> {CmdId, SubcmdId};
            // Only one byte is written for the modality, so the enum's integer value must fit in a
            // single byte on the wire.
            response.AddRange(((int) modalityIdentifier).ToBigEndianBytes(1));
            var value = (byte)0;
            // Bit 0 carries readFromSequence and bit 1 carries sendContinuousResponses, and the
            // other six bits stay zero.
            if (readFromSequence) { value |= 0x01; }
            if (sendContinuousResponses) { value |= 0x02; }
            response.Add(value);
            response.AddRange(startingSequenceNumber.ToBigEndianBytes(4));
            response.AddRange(numberOfRecordsToRead.ToBigEndianBytes(2));
            return response;
        }
    
        public static (OperableModalityIdentifiers, Boolean, Boolean, UInt32, UInt16) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // The two id bytes are compared before anything else is decoded, so a payload meant
            // for a different command is rejected before its fields are read.
            if (bytes.Array[bytes.Offset] != CmdId) throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if (bytes.Array[bytes.Offset + 1] != SubcmdId) throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            var modalityIdentifier = (OperableModalityIdentifiers)bytes.Array[bytes.Offset + 2];
            var readFromSequence = (bytes.Array[bytes.Offset + 3] & 0x01) != 0;
            var sendContinuousResponses = (bytes.Array[bytes.Offset + 3] & 0x02) != 0;
            // Offsets 4 and 8 match where ToBytes places the sequence number and record count,
            // after the two ids, the modality byte and the flag byte.
            var startingSequenceNumber = bytes.GetUInt32(4, true);
            var numberOfRecordsToRead = bytes.GetUInt16(8, true);
            // Exactly ten bytes are consumed and anything after them is handed back; an input of
            // exactly ten bytes yields the shared empty array.
            remainingBytes = bytes.Count > 10 ? bytes.Skip(10) : PiccoloProtocolExtensions.EmptyByteArray;
            return (modalityIdentifier, readFromSequence, sendContinuousResponses, startingSequenceNumber, numberOfRecordsToRead);
        }
    }
}
