/*
 * Builds version 2 of the audio ADC calibration start request, sub-command 0x11, which carries
 * four calibration counts. Each count is range-checked to 0–255 and narrowed to one byte. The
 * payload is a length byte of 4 followed by the four counts in argument order. The command is sent
 * on the Programming service without the programming lock and expects no response data.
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

    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Audio.StartAdcCalibrationV2 instead.")]
    public class AudioStartAdcCalibrationCommandFactoryV2
        : DeviceSubCommandFactory, IAudioStartAdcCalibrationCommandFactoryV2
    {
        /****************************************** Constant & Static Fields ******************************************/
        private const Byte lengthByte = 4;

        /****************************************** Instance Fields ******************************************/

        /*********************************************** Properties ***********************************************/

        public override Byte CommandCode { get => 0x11; }
        /// <summary>
        /// Bit 17 pairs with code 0x11, one above the version-1 calibration command at 0x10 and bit
        /// 16.
        /// </summary>
        public override Int32 CapabilityBitIndex { get => 17; }
        protected override DeviceCommandType CommandType { get => DeviceCommandType.Audio; }

        /**************************************************** API *************************************************/

        public IPiccoloCommand<INullResponse> CreateCommand(Int32 calibrationCount1,
                                                                   Int32 calibrationCount2,
                                                                   Int32 calibrationCount3,
                                                                   Int32 calibrationCount4)
        {
            // Each count goes through ThrowIfOutOfBounds with bounds 0 and 255, the range one byte
            // can hold, before the cast to Byte, and the checks run in argument order. Counts 1,
            // 2, 3 and 4 produce the payload 04 01 02 03 04. The lengthByte constant of 4 matches
            // the four count bytes after it.
            var command =
                new ExtendedPacketizationPiccoloCommandWithNullResponse
                (
                    PiccoloServiceType.Programming,
                    GetSubCommandBytes
                        (
                            new Byte[]
                            {
                                lengthByte,
                                ((Byte) calibrationCount1.ThrowIfOutOfBounds(nameof(calibrationCount1), 0, 255)),
                                ((Byte) calibrationCount2.ThrowIfOutOfBounds(nameof(calibrationCount2), 0, 255)),
                                ((Byte) calibrationCount3.ThrowIfOutOfBounds(nameof(calibrationCount3), 0, 255)),
                                ((Byte) calibrationCount4.ThrowIfOutOfBounds(nameof(calibrationCount4), 0, 255)),
                            }
                        ),
                    isProgrammingLockRequired: false
                );

            // The caller gets a command with no decoder, since the result type is INullResponse.
            return command;
        }
    }
}
