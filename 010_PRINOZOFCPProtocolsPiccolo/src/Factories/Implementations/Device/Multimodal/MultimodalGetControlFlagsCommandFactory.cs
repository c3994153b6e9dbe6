/*
 * Builds the command that reads the multimodal control flags, sub-command 0x03 with capability bit
 * 3. CreateCommand wraps the sub-command bytes in an extended-packetization command on the
 * programming service and attaches DecodeResponse. DecodeResponse checks the reply's length byte
 * before turning the two bytes after it into MultimodalControlFlags.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Multimodal;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Multimodal;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.Multimodal
{
    /// <inheritdoc cref="IMultimodalGetControlFlagsCommandFactory" />
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Multimodal.GetControlFlagsV1 instead.")]
    public class MultimodalGetControlFlagsCommandFactory : DeviceSubCommandFactory, IMultimodalGetControlFlagsCommandFactory
    {
        /// <inheritdoc />
        public override byte CommandCode => 0x03;

        /// <inheritdoc />
        public override int CapabilityBitIndex => 3;

        /// <inheritdoc />
        protected override DeviceCommandType CommandType => DeviceCommandType.Multimodal;

        /// <inheritdoc />
        public IPiccoloCommand<MultimodalControlFlags> CreateCommand()
        {
            return new ExtendedPacketizationPiccoloCommand<MultimodalControlFlags>(PiccoloServiceType.Programming,
                GetSubCommandBytes(), false, DecodeResponse);
        }

        /// <summary>
        /// Reply: a length byte, then the 16-bit flag word (inhibit byte, force byte).
        /// </summary>
        private static MultimodalControlFlags DecodeResponse(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            // Viewing the segment as IReadOnlyList gives indexing relative to the segment's own
            // start, so source[0] is the reply's length byte.
            IReadOnlyList<byte> source = responseFromAid;
            // A length below 2 cannot hold the 16-bit flag word, so the reply is rejected, and the
            // raw bytes are included in hex in the message.
            if (source[0] < 2)
            {
                throw new ArgumentOutOfRangeException(nameof(responseFromAid),
                    "The aid returned an invalid length field in response to a command: " + responseFromAid.ToHexString(" "));
            }
            // The buffer must hold the length byte plus as many bytes as the length announces. For
            // example, a length of 2 needs at least 3 bytes, so the reply 02 AA fails here.
            if (source.Count < source[0] + 1)
            {
                throw new ArgumentOutOfRangeException(nameof(responseFromAid),
                    "The aid returned insufficient data in response to a command: " + responseFromAid.ToHexString(" "));
            }

            // The length byte and all the bytes it announces are consumed. For example, 03 AA BB
            // CC DD hands back only DD, so a length above 2 also skips its extra bytes.
            remainingBytes = responseFromAid.Skip(source[0] + 1);
            // The flags are read from offset 1, right after the length byte. Only these two bytes
            // are used, even when the announced length is larger.
            return (MultimodalControlFlags)source.GetUInt16(1);
        }
    }
}
