/*
 * Builds the first version of the multimodal start-records-request sub-command, which yields no
 * decoded reply. The eight-byte payload is the modality, a flags byte, four starting-sequence
 * bytes and a 16-bit record count. The flags byte has bit 0 set when a starting sequence number is
 * given, and bit 1 set for continuous responses.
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
    /// <inheritdoc cref="IMultimodalStartRecordsRequestCommandFactory"/>
	[Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Multimodal.StartRecordsRequestV1 instead.", false)]
    public class MultimodalStartRecordsRequestCommandFactory : DeviceSubCommandFactory, IMultimodalStartRecordsRequestCommandFactory
    {
        /// <inheritdoc />
        public override byte CommandCode => 0x08;

        ///<inheritdoc />
        public override int CapabilityBitIndex => 8;

        ///<inheritdoc />
        protected override DeviceCommandType CommandType => DeviceCommandType.Multimodal;

        /// <inheritdoc />
        public IPiccoloCommand<INullResponse> CreateCommand(OperableModalityIdentifiers modalityIdentifier, bool continuousResponses, uint? startingSequenceNumber,
            ushort? numberOfRecordsToRead)
        {
            // A count is range-checked only when responses are not continuous. The type already
            // caps it at 65535, so the check in effect rejects zero.
            if (!continuousResponses && numberOfRecordsToRead != null)
            {
                ((int)numberOfRecordsToRead.Value).ThrowIfOutOfBounds(nameof(numberOfRecordsToRead), 1, ushort.MaxValue);
            }

            byte startingSequenceNumbeFlag = Convert.ToByte(startingSequenceNumber != null);
            var continuousResponsesFlag = (byte)(Convert.ToByte(continuousResponses) << 1);
            // For example, continuous with no starting number gives 0x02, a starting number
            // without continuous gives 0x01, and both give 0x03.
            var flags = (byte)(startingSequenceNumbeFlag | continuousResponsesFlag);

            // A missing count is sent as zero.
            ushort recordsToRead = numberOfRecordsToRead ?? 0;
            // A missing starting number is sent as four zero bytes, and bit 0 of the flags marks
            // whether the field is meaningful.
            var sequenceNumberBytes = (startingSequenceNumber == null) ? new byte[4] : startingSequenceNumber.Value.ToBigEndianBytes();

            // Unlike the V2 factory, this version has no leading 0x08 byte before the modality.
            var subCommandBytes = new List<byte>()
            {
                (byte)modalityIdentifier,
                flags
            };

            subCommandBytes.AddRange(sequenceNumberBytes);
            // The count goes high byte first, so 300 is sent as 01 2C.
            subCommandBytes.Add(recordsToRead.HighByte());
            subCommandBytes.Add(recordsToRead.LowByte());

            return new ExtendedPacketizationPiccoloCommandWithNullResponse(
                PiccoloServiceType.Programming, GetSubCommandBytes(subCommandBytes), false);
        }
    }
}
