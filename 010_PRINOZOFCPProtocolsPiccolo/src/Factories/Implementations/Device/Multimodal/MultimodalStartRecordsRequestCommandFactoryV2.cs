/*
 * Builds the V2 multimodal start-records-request sub-command and decodes its reply into a small
 * integer. The request repeats the first version's layout, but with a leading 0x08 byte, so it is
 * nine bytes long. The flags byte again has bit 0 for a supplied starting sequence number and bit
 * 1 for continuous responses. DecodeResponse checks the length and error bytes, then returns the
 * low five bits of the byte at index 2.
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
    /// <inheritdoc cref="IMultimodalStartRecordsRequestCommandFactoryV2"/>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Multimodal.StartRecordsRequestV2 instead.", false)]
    public class MultimodalStartRecordsRequestCommandFactoryV2 : DeviceSubCommandFactory, IMultimodalStartRecordsRequestCommandFactoryV2
    {
        /// <inheritdoc />
        public override byte CommandCode => 0x0A;

        ///<inheritdoc />
        public override int CapabilityBitIndex => 10;

        ///<inheritdoc />
        protected override DeviceCommandType CommandType => DeviceCommandType.Multimodal;

        /// <inheritdoc />
        public IPiccoloCommand<int> CreateCommand(OperableModalityIdentifiers modalityIdentifier, bool continuousResponses, uint? startingSequenceNumber,
            ushort? numberOfRecordsToRead)
        {
            // As in the first version, a count is range-checked only for non-continuous requests,
            // which rejects zero.
            if (!continuousResponses && numberOfRecordsToRead != null)
            {
                ((int)numberOfRecordsToRead.Value).ThrowIfOutOfBounds(nameof(numberOfRecordsToRead), 1, ushort.MaxValue);
            }

            // Bits 0 and 1 combine as in the first version, so both options set give 0x03.
            byte startingSequenceNumbeFlag = Convert.ToByte(startingSequenceNumber != null);
            var continuousResponsesFlag = (byte)(Convert.ToByte(continuousResponses) << 1);
            var flags = (byte)(startingSequenceNumbeFlag | continuousResponsesFlag);

            ushort recordsToRead = numberOfRecordsToRead ?? 0;
            var sequenceNumberBytes = (startingSequenceNumber == null) ? new byte[4] : startingSequenceNumber.Value.ToBigEndianBytes();

            // The leading 0x08 comes before the modality and flags, and the total payload is 9
            // bytes.
            var subCommandBytes = new List<byte>()
            {
                0x08,
                (byte)modalityIdentifier,
                flags
            };

            // A null starting number adds four zero bytes, and a null count adds two zero bytes.
            subCommandBytes.AddRange(sequenceNumberBytes);
            subCommandBytes.Add(recordsToRead.HighByte());
            subCommandBytes.Add(recordsToRead.LowByte());

            return new ExtendedPacketizationPiccoloCommand<int>(PiccoloServiceType.Programming, GetSubCommandBytes(subCommandBytes), false,
                DecodeResponse);
        }

        /// <summary>
        /// Expected reply layout is a length byte, an error byte at index 1, and a value byte at
        /// index 2.
        /// </summary>
        private int DecodeResponse(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            var source = (IReadOnlyList<byte>)responseFromAid;
            var lengthField = source[0];
            // A length below 2 cannot include both the error and value bytes.
            if (lengthField < (2))
            {
                throw new ArgumentOutOfRangeException(nameof(responseFromAid), "The aid returned an invalid length field in response to a command: " +
                                                                               responseFromAid.ToHexString(" "));
            }

            var lengthFieldPlusOne = lengthField + 1;

            if (source.Count < lengthFieldPlusOne)
            {
                throw new ArgumentOutOfRangeException(nameof(responseFromAid), "The aid returned insufficient data in response to a command: " +
                                                                               responseFromAid.ToHexString(" "));
            }

            // Any nonzero code throws, and the code is formatted with the invariant culture.
            byte errorCode = source[1];
            if (errorCode != 0)
            {
                throw new InvalidOperationException(FormattableString.Invariant($"Executing the CMD_ID_MM_START_RECORDS_REQUEST_V2 command failed. The aid returned error code {errorCode}."));
            }

            // The segment advances past lengthField + 1 bytes, the length byte included.
            remainingBytes = responseFromAid.Skip(lengthFieldPlusOne);

            // Masking with 0x1F keeps bits 0 to 4, so 0xE5 becomes 5, and the result is always 0
            // to 31.
            return (source[2] & 0x1F);
        }
    }
}
