/*
 * Builds the request that starts an audio applet: sub-command 0x0C, sent on the Programming
 * service with the programming lock required. The applet id is bounds-checked to 0–0xFFFF and sent
 * as two bytes, high first. One argument byte follows, and all three come after a length byte of
 * 3.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.Audio
{
    #region Using Directives

    using System;

    using PRINOZO.Common.Extensions.System;
    using PRINOZO.FCP.Protocols.Piccolo.Commands;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
    using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Audio;

    #endregion

    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Audio.StartAppletV1 instead.")]
    public class AudioStartAppletCommandFactory : DeviceSubCommandFactory, IAudioStartAppletCommandFactory
    {
        /****************************************** Constant & Static Fields ******************************************/
        private const Byte lengthByte = 3;

        /****************************************** Instance Fields ******************************************/

        /*********************************************** Properties ***********************************************/

        public override Byte CommandCode { get => 0x0C; }
        /// <summary>
        /// Bit 12 pairs with command code 0x0C.
        /// </summary>
        public override Int32 CapabilityBitIndex { get => 12; }
        protected override DeviceCommandType CommandType { get => DeviceCommandType.Audio; }

        /**************************************************** API *************************************************/

        public IPiccoloCommand<INullResponse> CreateCommand(Int32 appletId, Byte appletArgument)
        {
            // Bounds 0 and 0xFFFF keep the id within UInt16 before the cast; id 0x1234 with
            // argument 5 gives the payload 03 12 34 05.
            var validId      = (UInt16) appletId.ThrowIfOutOfBounds(nameof(appletId), lowerBound: 0, upperBound: 0xFFFF);
            // The lengthByte constant of 3 counts the two id bytes and the argument byte that
            // follow it.
            var queryCommand =
                new ExtendedPacketizationPiccoloCommandWithNullResponse
                (
                    PiccoloServiceType.Programming,
                    GetSubCommandBytes
                    (
                        new[]
                        {
                            lengthByte,
                            validId.HighByte(),
                            validId.LowByte(),
                            appletArgument
                        }
                    ),
                    isProgrammingLockRequired: true
                );

            return queryCommand;
        }
    }
}
