/*
 * Builds the first version of the audio ADC calibration start request: sub-command 0x10 with no
 * payload and no response data. It is sent on the Programming service without the programming
 * lock.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.Audio
{
    #region Using Directives

    using System;

    using PRINOZO.FCP.Protocols.Piccolo.Commands;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
    using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Audio;

    #endregion

    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Audio.StartAdcCalibrationV1 instead.")]
    public class AudioStartAdcCalibrationCommandFactory
        : DeviceSubCommandFactory, IAudioStartAdcCalibrationCommandFactory
    {
        /****************************************** Constant & Static Fields ******************************************/

        /****************************************** Instance Fields ******************************************/

        /*********************************************** Properties ***********************************************/

        public override Byte CommandCode { get => 0x10; }
        /// <summary>
        /// CapabilityBitIndex 16 is the decimal form of command code 0x10; the V2 factory uses 0x11
        /// and 17.
        /// </summary>
        public override Int32 CapabilityBitIndex { get => 16; }
        protected override DeviceCommandType CommandType { get => DeviceCommandType.Audio; }

        /**************************************************** API *************************************************/

        public IPiccoloCommand<INullResponse> CreateCommand()
        {
            // No payload is passed to GetSubCommandBytes here, unlike V2, which passes a length
            // byte and four counts.
            var command =
                new ExtendedPacketizationPiccoloCommandWithNullResponse
                (
                    PiccoloServiceType.Programming,
                    GetSubCommandBytes(),
                    isProgrammingLockRequired: false
                );

            return command;
        }
    }
}
