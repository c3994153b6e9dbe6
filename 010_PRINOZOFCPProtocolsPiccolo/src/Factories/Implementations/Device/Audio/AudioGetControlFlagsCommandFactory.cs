/*
 * Builds the request that reads the audio control flags and turns the reply into an
 * AudioControlFlags value. CreateCommand wraps the sub-command bytes in an extended-packetization
 * command on the Programming service, requires the programming lock, and passes DecodeResponse as
 * the reply parser. DecodeResponse checks the length-prefixed reply block, returns any bytes after
 * it through remainingBytes, and reads the flag word from the block.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.Audio
{
    #region Using Directives

    using System;
    using global::System.Collections.Generic;

    using PRINOZO.Common.Extensions.System;
    using PRINOZO.FCP.Protocols.Piccolo.Commands;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
    using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Audio;

    #endregion

    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Audio.GetControlFlagsV1 instead.")]
    public class AudioGetControlFlagsCommandFactory : DeviceSubCommandFactory, IAudioGetControlFlagsCommandFactory
    {
        /****************************************** Constant & Static Fields ******************************************/

        /****************************************** Instance Fields ******************************************/

        /*********************************************** Properties ***********************************************/

        public override Byte CommandCode { get; } = 0x03;
        /// <summary>
        /// The bit index equals the command code (0x03 = 3), the same pairing the other audio
        /// factories here use.
        /// </summary>
        public override Int32 CapabilityBitIndex { get => 3; }
        protected override DeviceCommandType CommandType { get; } = DeviceCommandType.Audio;

        /**************************************************** API *************************************************/

        public IPiccoloCommand<AudioControlFlags> CreateCommand()
        {
            // The programming lock is required even though this only reads, as it is for the audio
            // status read.
            var command =
                new ExtendedPacketizationPiccoloCommand<AudioControlFlags>
                (
                    PiccoloServiceType.Programming,
                    GetSubCommandBytes(),
                    isProgrammingLockRequired: true,
                    DecodeResponse
                );

            return command;
        }

        /*********************************************** Helpers ***********************************************/

        private AudioControlFlags DecodeResponse(ArraySegment<Byte>  responseFromAid,
                                                 out ArraySegment<Byte> remainingBytes)
        {
            // Viewed as an IReadOnlyList, the segment is indexed from its own offset, so data[0]
            // is the first reply byte, the length field.
            var data = (IReadOnlyList<Byte>) responseFromAid;
            var responseSize = data[0];
            const Int32 minSize = 1;
           
            // A length of zero means the reply carries no payload, so it is rejected before any
            // flag bytes are read.
            if (responseSize < minSize)
            {
                throw new ArgumentOutOfRangeException
                (
                    nameof(responseFromAid),
                    $"The aid returned an invalid length field in response to a command: " +
                    $"{responseFromAid.ToHexString()}"
                );
            }

            // The block is the length byte plus the payload it counts; a reply 02 AB CD gives size
            // 2 and a block of 3 bytes.
            var responseBlockSize = responseSize + 1;

            // Rejects a length field that claims more bytes than the segment actually holds.
            if (data.Count < responseBlockSize)
            {
                throw new ArgumentOutOfRangeException
                (
                    nameof(responseFromAid),
                    $"The aid returned insufficient data in response to a command: " +
                    $"{responseFromAid.ToHexString()}"
                );
            }

            // Bytes past this block are handed back so that any further data in the same reply can
            // still be parsed.
            remainingBytes = responseFromAid.Skip(responseBlockSize);

            // The flag word is read from the two bytes after the length field, AB and CD in the 02
            // AB CD example.
            return (AudioControlFlags) data.GetUInt16(1);
        }
    }
}
