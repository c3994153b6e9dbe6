/*
 * Builds the audio read-status request and turns its reply into AudioStatusFlags. Unlike the other
 * audio factories shown, it sends the command on the combined ProgrammingAndRealTime service type,
 * while still requiring the programming lock. DecodeResponse is public and static, so a reply can
 * be parsed without a factory instance. It validates the length-prefixed block, returns the
 * trailing bytes, and casts the single status byte.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.Audio
{
    #region Using Directives

    using System;
    using global::System.Collections.Generic;

    using PRINOZO.Common.Extensions.System;
    using PRINOZO.FCP.Protocols.Piccolo.Commands;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Audio;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
    using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Audio;

    #endregion

    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Audio.GetStatusV1 instead.")]
    public class AudioReadStatusCommandFactory : DeviceSubCommandFactory, IAudioReadStatusCommandFactory
    {
        /****************************************** Constant & Static Fields ******************************************/

        /****************************************** Instance Fields ******************************************/

        /*********************************************** Properties ***********************************************/

        public override Byte CommandCode { get; } = 0x02;
        /// <summary>
        /// Bit 2 pairs with command code 0x02.
        /// </summary>
        public override Int32 CapabilityBitIndex { get; } = 2;
        protected override DeviceCommandType CommandType { get; } = DeviceCommandType.Audio;

        /**************************************************** API *************************************************/

        public IPiccoloCommand<AudioStatusFlags> CreateCommand()
        {
            // This is the one audio command here sent on ProgrammingAndRealTime rather than
            // Programming alone.
            var command =
                new ExtendedPacketizationPiccoloCommand<AudioStatusFlags>
                (
                    PiccoloServiceType.ProgrammingAndRealTime,
                    GetSubCommandBytes(),
                    isProgrammingLockRequired: true,
                    DecodeResponse
                );

            return command;
        }

        /*********************************************** Helpers ***********************************************/

        public static AudioStatusFlags DecodeResponse(ArraySegment<Byte>  responseFromAid,
                                               out ArraySegment<Byte> remainingBytes)
        {
            // The list view indexes from the segment's offset, so data[0] is the length field of
            // this reply.
            var data = (IReadOnlyList<Byte>) responseFromAid;
            var responseSize = data[0];
            // At least one payload byte is needed, because the status is read from data[1].
            var minSize = 1;
            if (responseSize < minSize)
            {
                throw new ArgumentOutOfRangeException
                (
                    nameof(responseFromAid),
                    $"The aid returned an invalid length field in response to a command: " +
                    $"{responseFromAid.ToHexString()}"
                );
            }

            // For example, a reply 01 05 has size 1, a block of 2 bytes and status 0x05; a third
            // byte, if present, is left in remainingBytes.
            var responseBlockSize = responseSize + 1;

            // Rejects a length field that promises more bytes than the segment contains.
            if (data.Count < responseBlockSize)
            {
                throw new ArgumentOutOfRangeException
                (
                    nameof(responseFromAid),
                    $"The aid returned insufficient data in response to a command: " +
                    $"{responseFromAid.ToHexString()}"
                );
            }

            // The consumed block is skipped so the caller receives only what follows it.
            remainingBytes = responseFromAid.Skip(responseBlockSize);

            // Only the first payload byte is used; any further payload bytes inside the block are
            // consumed but ignored.
            return (AudioStatusFlags) data[1];
        }
    }
}
