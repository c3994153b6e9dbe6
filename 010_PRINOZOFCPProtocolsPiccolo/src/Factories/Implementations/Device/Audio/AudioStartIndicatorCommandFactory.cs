/*
 * Builds the audio start-indicator request, sub-command 0x0A, which carries one count byte.
 * CreateCommand bounds-checks the count to 0–0xFF and places it after a length byte of 1. The
 * command is sent on the Programming service with the programming lock required and expects no
 * response data.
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

    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Audio.StartIndicatorV1 instead.")]
    public class AudioStartIndicatorCommandFactory : DeviceSubCommandFactory, IAudioStartIndicatorCommandFactory
    {
        /****************************************** Constant & Static Fields ******************************************/
        private const Byte ByteCountAfterCommandCode = 1;

        /****************************************** Instance Fields ******************************************/

        /*********************************************** Properties ***********************************************/

        public override Byte CommandCode  { get; } = 0x0A;
        /// <summary>
        /// Bit 10 pairs with command code 0x0A.
        /// </summary>
        public override Int32 CapabilityBitIndex { get; } = 10;
        protected override DeviceCommandType CommandType { get; } = DeviceCommandType.Audio;

        /**************************************************** API *************************************************/

        public IPiccoloCommand<INullResponse> CreateCommand(Int32 count)
        {
            // The bounds 0 and 0xFF match the single byte the count is sent in, so the Byte cast
            // below cannot wrap an accepted value.
            var validCount = (Byte) count.ThrowIfOutOfBounds(nameof(count), lowerBound: 0, upperBound: 0xFF);

            // ByteCountAfterCommandCode counts the one byte that follows it, so a count of 3
            // yields the payload 01 03.
            var queryData = new Byte[] { ByteCountAfterCommandCode, validCount};

            // The programming lock is required, as it is for the other audio start commands except
            // ADC calibration.
            var queryCommand =
                new ExtendedPacketizationPiccoloCommandWithNullResponse
                (
                    PiccoloServiceType.Programming,
                    GetSubCommandBytes(queryData),
                    isProgrammingLockRequired: true
                );

            return queryCommand;
        }
    }
}
