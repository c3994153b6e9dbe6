/*
 * Builds the multimodal read-status device sub-command and decodes its one-byte reply. The command
 * is sent on the programming service with command code 0x02 and no extra payload. DecodeResponse
 * checks the leading length byte, casts the byte that follows it to the status flags enum, and
 * hands the rest of the segment back.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Multimodal;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Multimodal;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.Multimodal
{
    /// <inheritdoc cref="IMultimodalReadStatusCommandFactory"/>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Multimodal.GetStatusV1 instead.", false)]
    public class MultimodalReadStatusCommandFactory : DeviceSubCommandFactory, IMultimodalReadStatusCommandFactory
    {
        /// <inheritdoc />
        public override byte CommandCode => 0x02;

        /// <inheritdoc />
        public IPiccoloCommand<MultimodalStatusFlags> CreateCommand()
        {
            // Passing false here matches most factories in this document.
            return new ExtendedPacketizationPiccoloCommand<MultimodalStatusFlags>(PiccoloServiceType.Programming,
                GetSubCommandBytes(), false, DecodeResponse);
        }

        /// <summary>
        /// Expected reply layout is a length byte, then the status byte at index 1.
        /// </summary>
        private MultimodalStatusFlags DecodeResponse(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            var source = (IReadOnlyList<byte>)responseFromAid;
            var lengthField = source[0];
            // A length of zero would leave no status byte, so it is rejected.
            if (lengthField < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(responseFromAid),
                    "The aid returned an invalid length field in response to a command: " +
                    responseFromAid.ToHexString(" "));
            }

            var lengthFieldPluseOne = lengthField + 1;

            // The segment must hold the length byte plus lengthField bytes, or the reply is
            // treated as truncated.
            if (source.Count < lengthFieldPluseOne)
            {
                throw new ArgumentOutOfRangeException(nameof(responseFromAid),
                    "The aid returned insufficient data in response to a command: " +
                    responseFromAid.ToHexString(" "));
            }

            // For the segment 01 05 AA, two bytes are consumed, 5 is returned as the flags value,
            // and AA remains.
            remainingBytes = responseFromAid.Skip(lengthFieldPluseOne);
            // Only the byte at index 1 is read, even when the length byte says more bytes follow.
            return (MultimodalStatusFlags)source[1];
        }

        ///<inheritdoc />
        public override int CapabilityBitIndex { get; } = 2;

        ///<inheritdoc />
        protected override DeviceCommandType CommandType { get; } = DeviceCommandType.Multimodal;
    }
}
