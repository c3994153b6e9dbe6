/*
 * Builds two commands that ask how many records a modality holds. The first returns the total
 * count. The second counts from a given sequence number and reports whether the aid had that
 * sequence. Both encode their payload with the generated
 * InternalMmGetNumberOfRecordsAvailableV1Command, drop the first two bytes of that encoding, and
 * share the Decode helper for the reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Multimodal;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Multimodal;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.Multimodal
{
    /// <inheritdoc cref="IMultimodalReadNumberOfRecordsAvailableCommandFactory" />
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Multimodal.GetNumberOfRecordsAvailableV1 instead.")]
    public class MultimodalReadNumberOfRecordsAvailableCommandFactory : DeviceSubCommandFactory, IMultimodalReadNumberOfRecordsAvailableCommandFactory
    {
        /// <inheritdoc />
        public override byte CommandCode => 0x07;

        /// <inheritdoc />
        public override int CapabilityBitIndex => 7;

        /// <inheritdoc />
        protected override DeviceCommandType CommandType => DeviceCommandType.Multimodal;

        /// <inheritdoc />
        public IPiccoloCommand<int> CreateReadNumberOfAvailableRecordsCommand(OperableModalityIdentifiers modalityIdentifier)
        {
            // This variant passes true with sequence number 0, while the other passes false with
            // the caller's number. Skip(2) keeps the first two generated bytes out of
            // GetSubCommandBytes. The ushort count cast to int always lies between 0 and 65535.
            return new ExtendedPacketizationPiccoloCommand<int>(PiccoloServiceType.Programming,
                GetSubCommandBytes(InternalMmGetNumberOfRecordsAvailableV1Command.ToBytes(modalityIdentifier, true, 0).Skip(2).ToList()), false,
                (ArraySegment<byte> bytes, out ArraySegment<byte> remaining) => (int)Decode(bytes, out remaining).NumberOfRecordsAvailable);
        }

        /// <inheritdoc />
        public IPiccoloCommand<(bool success, int? numberOfRecordsAvailable)> CreateTryReadNumberOfAvailableRecordsFromSequenceNumberCommand(
            OperableModalityIdentifiers modalityIdentifier, uint startingSequenceNumber)
        {
            // The payload is built the same way as for the plain count, with false and
            // startingSequenceNumber handed to the generated encoder.
            return new ExtendedPacketizationPiccoloCommand<(bool, int?)>(PiccoloServiceType.Programming,
                GetSubCommandBytes(InternalMmGetNumberOfRecordsAvailableV1Command.ToBytes(modalityIdentifier, false, startingSequenceNumber).Skip(2).ToList()), false,
                (ArraySegment<byte> bytes, out ArraySegment<byte> remaining) =>
                {
                    var response = Decode(bytes, out remaining);
                    // When SequencePresent is false, the count is discarded. For example, a reply
                    // with the flag clear and a count of 7 still yields (false, null).
                    return response.SequencePresent ? (true, (int?)response.NumberOfRecordsAvailable) : (false, null);
                });
        }

        /// <summary>
        /// Forwards to the generated response parser, so both commands decode their reply and the
        /// unconsumed bytes in one place.
        /// </summary>
        private static (byte Length, bool SequencePresent, ushort NumberOfRecordsAvailable) Decode(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
            => InternalMmGetNumberOfRecordsAvailableV1Response.FromBytes(bytes, out remainingBytes);
    }
}
