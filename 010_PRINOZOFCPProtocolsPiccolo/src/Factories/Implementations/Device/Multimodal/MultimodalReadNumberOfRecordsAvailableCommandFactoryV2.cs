/*
 * Builds two forms of the multimodal read-number-of-records-available sub-command and decodes
 * their replies. Both requests are 0x06, a modality byte, a mode byte and four sequence-number
 * bytes, framed by GetSubCommandBytes. Mode 0x01 with a zero sequence asks for all available
 * records. Mode 0x00 carries a caller's starting sequence number. Both decoders check the same
 * 9-byte reply, made of a length byte, an error byte, a presence flag, a 16-bit count at indexes 3
 * and 4, and a 32-bit sequence number at indexes 5 to 8.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Multimodal;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.Multimodal
{
	/// <inheritdoc cref="IMultimodalReadNumberOfRecordsAvailableCommandFactoryV2"/>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Multimodal.GetNumberOfRecordsAvailableV2 instead.", false)]
    public class MultimodalReadNumberOfRecordsAvailableCommandFactoryV2 : DeviceSubCommandFactory, IMultimodalReadNumberOfRecordsAvailableCommandFactoryV2
    {
        /// <inheritdoc />
        public override byte CommandCode => 0x0D;

        ///<inheritdoc />
        public override int CapabilityBitIndex => 13;

        ///<inheritdoc />
        protected override DeviceCommandType CommandType => DeviceCommandType.Multimodal;

        /// <summary>
        /// The declared tuple names numberAvailable and maxCount differ from the decoder's names.
        /// C# matches tuples by position, so maxCount carries the value the decoder reads at index
        /// 5.
        /// </summary>
        public IPiccoloCommand<(int numberAvailable, int maxCount)> CreateReadNumberOfAvailableRecordsCommand(
            OperableModalityIdentifiers modalityIdentifier)
        {
            // This is an int zero with size 4, so four zero bytes fill the sequence-number slot in
            // this mode.
            var startingSequenceNumberBytes = 0.ToBigEndianBytes(4);

            var subCommandBytes = new List<byte>
            {
                0x06,
                (byte)modalityIdentifier,
                0x01
            };

            // The resulting payload is 06, modality, 01, 00 00 00 00.
            subCommandBytes.AddRange(startingSequenceNumberBytes);

            return new ExtendedPacketizationPiccoloCommand<(int NumberOfAvailableRecords, int SequenceNumber)>(PiccoloServiceType.Programming,
                GetSubCommandBytes(subCommandBytes), false, DecodeAllAvailableRecordsResponse);
        }

        /// <summary>
        /// The starting sequence number is sent as a uint in big-endian byte order. The decoded
        /// result says whether the device held that number.
        /// </summary>
        public IPiccoloCommand<(bool success, int? numberOfRecordsAvailable, int maxCount)> CreateTryReadNumberOfAvailableRecordsFromSequenceNumberCommand(
            OperableModalityIdentifiers modalityIdentifier, uint startingSequenceNumber)
        {
            var startingSequenceNumberBytes = startingSequenceNumber.ToBigEndianBytes();

            // Mode byte 0x00 selects counting from the supplied sequence number, rather than the
            // 0x01 count-all mode above.
            var subCommandBytes = new List<byte>
            {
                0x06,
                (byte)modalityIdentifier,
                0x00
            };

            subCommandBytes.AddRange(startingSequenceNumberBytes);

            return new ExtendedPacketizationPiccoloCommand<(bool StartingSequenceNumberPresent, int? NumberOfAvailableRecords, int SequenceNumber)>(PiccoloServiceType.Programming,
                GetSubCommandBytes(subCommandBytes), false, DecodeTryFromSequenceNumberResponse);
        }

        /// <summary>
        /// On success, returns the 16-bit count from indexes 3 and 4 and the sequence number from
        /// indexes 5 to 8. Error code 1 is reported as an invalid modality, and any other nonzero
        /// code as a general read error.
        /// </summary>
        private (int NumberOfAvailableRecords, int SequenceNumber) DecodeAllAvailableRecordsResponse(ArraySegment<byte> responseFromAid, out
            ArraySegment<byte> remainingBytes)
        {
            var source = (IReadOnlyList<byte>)responseFromAid;
            var lengthField = source[0];
            var errorCode = source[1];
            // This read happens before the length checks, so a segment shorter than nine bytes
            // throws from the indexer, not with the messages below.
            var sequenceNumber = (int)source.GetUInt32(5, true);

            // A length byte of 8 covers the error, flag, count and sequence bytes, so the whole
            // reply is 9 bytes.
            if (lengthField < 8)
            {
                throw new ArgumentOutOfRangeException(nameof(responseFromAid),
                    "The aid returned an invalid length field in response to a command: " +
                    responseFromAid.ToHexString(" "));
            }

            int lengthFieldPluseOne = lengthField + 1;

            if (source.Count < lengthFieldPluseOne)
            {
                throw new ArgumentOutOfRangeException(nameof(responseFromAid),
                    "The aid returned insufficient data in response to a command: " +
                    responseFromAid.ToHexString(" "));
            }

            if (errorCode == 1)
            {
                throw new InvalidOperationException(
                    "The modality identifier provided is not valid. Error code :" + source[1]);
            }

            if (errorCode != 0)
            {
                throw new InvalidOperationException("An error has occured while reading records. Error code :" + source[1]);
            }

            // Exactly lengthField + 1 bytes are consumed. With a length of 8 and a 12-byte
            // segment, 3 bytes remain.
            remainingBytes = responseFromAid.Skip(lengthFieldPluseOne);
            var numberOfRecordsAvailable = (int)source.GetUInt16(3, true);

            return (numberOfRecordsAvailable, sequenceNumber);
        }

        /// <summary>
        /// Unlike the decoder above, this one uses the presence flag at index 2 and checks that the
        /// count agrees with it.
        /// </summary>
        private (bool StartingSequenceNumberPresent, int? NumberOfAvailableRecords, int SequenceNumber)
            DecodeTryFromSequenceNumberResponse(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            var source = (IReadOnlyList<byte>)responseFromAid;
            var lengthField = source[0];
            var errorCode = source[1];
            var lastSequenceNumberInAid = (int)source.GetUInt32(5, true);

            if (lengthField < 8)
            {
                throw new ArgumentOutOfRangeException(nameof(responseFromAid),
                    "The aid returned an invalid length field in response to a command: " +
                    responseFromAid.ToHexString(" "));
            }

            int lengthFieldPluseOne = lengthField + 1;

            if (source.Count < lengthFieldPluseOne)
            {
                throw new ArgumentOutOfRangeException(nameof(responseFromAid),
                    "The aid returned insufficient data in response to a command: " +
                    responseFromAid.ToHexString(" "));
            }

            if (errorCode == 1)
            {
                throw new InvalidOperationException(
                    "The modality identifier provided is not valid. Error code :" + source[1]);
            }

            if (errorCode != 0)
            {
                throw new InvalidOperationException("An error has occured while reading records. Error code :" + source[1]);
            }

            remainingBytes = responseFromAid.Skip(lengthFieldPluseOne);

            // Convert.ToBoolean treats any nonzero flag byte as present.
            bool startingSequenceNumberPresent = Convert.ToBoolean(source[2]);
            int numberOfAvailableRecords = source.GetUInt16(3, true);

            // If the starting number is absent, the count must be zero, and the result is (false,
            // 0, last sequence number).
            if (!startingSequenceNumberPresent)
            {
                if (numberOfAvailableRecords != 0)
                {
                    throw new InvalidOperationException("The starting sequence number was not present on the device, but the number " +
                                                        "of records returned was not zero.");
                }

                return (false, numberOfAvailableRecords, lastSequenceNumberInAid);
            }

            // The count is unsigned 16-bit, so this branch means zero. ThrowIfLessThan then
            // rejects a present starting number that has no records.
            if (numberOfAvailableRecords < 1)
            {
                numberOfAvailableRecords.ThrowIfLessThan(nameof(numberOfAvailableRecords), 1);
            }

            return (true, numberOfAvailableRecords, lastSequenceNumberInAid);
        }
    }
}
