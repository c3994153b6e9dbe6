/*
 * Builds the Programming-service command that writes one segment of key data at a given offset,
 * with a flag choosing the private key. A five-byte header precedes the segment, and no reply data
 * is expected.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.RadioFrequency;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.RadioFrequency
{
    /// <inheritdoc cref="IRadioFrequencyWriteMadeForIphoneKeyCommandFactory" />
    public class RadioFrequencyWriteMadeForIphoneKeyCommandFactory : DeviceSubCommandFactory,
        IRadioFrequencyWriteMadeForIphoneKeyCommandFactory
    {
        /// <inheritdoc />
        public IPiccoloCommand<INullResponse> CreateCommand(bool isPrivateKey, int offset,
            IReadOnlyList<byte> keySegmentData)
        {
            // The offset may range from 0 to 65535, and the segment must hold 1 to 65535 bytes.
            // Both therefore fit the 16-bit header fields without wrapping.
            var offsetVerified = (ushort) offset.ThrowIfOutOfBounds(nameof(offset), 0, ushort.MaxValue);
            var length = (ushort) keySegmentData.Count.ThrowIfOutOfBounds($"{nameof(keySegmentData)} length", 1,
                ushort.MaxValue);

            // The buffer is the five header bytes plus the segment data.
            var data = new byte[5 + keySegmentData.Count];
            // The header is the key flag, the offset's high and low bytes, then the segment
            // length's high and low bytes. For a private key at offset 256 with three bytes, this
            // gives 01 01 00 00 03 followed by the three bytes, eight bytes in all.
            data[0] = (byte) (isPrivateKey ? 0x01 : 0x00);
            data[1] = offsetVerified.HighByte();
            data[2] = offsetVerified.LowByte();
            data[3] = length.HighByte();
            data[4] = length.LowByte();
            // The segment is copied as an array right after the header, at index 5.
            Array.Copy(keySegmentData.AsArray(), 0, data, 5, keySegmentData.Count);
            return new ExtendedPacketizationPiccoloCommandWithNullResponse(PiccoloServiceType.Programming,
                GetSubCommandBytes(data), true);
        }

        /// <inheritdoc />
        public override byte CommandCode => 0x08;

        /// <inheritdoc />
        public override int CapabilityBitIndex => 8;

        /// <inheritdoc />
        protected override DeviceCommandType CommandType => DeviceCommandType.RadioFrequency;
    }
}
