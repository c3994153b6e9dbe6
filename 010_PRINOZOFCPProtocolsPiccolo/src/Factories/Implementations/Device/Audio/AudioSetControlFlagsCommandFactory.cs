/*
 * Builds the request that sets or clears audio control flags. CreateCommand sanitizes the flags
 * and converts them to a 16-bit word. It then sends a payload made of a length byte, a
 * set-or-clear selector and the two flag bytes, high byte first. The command goes out on the
 * Programming service with the programming lock required.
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

    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Audio.SetControlFlagsV1 instead.")]
    public class AudioSetControlFlagsCommandFactory : DeviceSubCommandFactory, IAudioSetControlFlagsCommandFactory
    {
        /****************************************** Constant & Static Fields ******************************************/

        /****************************************** Instance Fields ******************************************/

        /*********************************************** Properties ***********************************************/

        public override Byte CommandCode { get; } = 0x04;
        /// <summary>
        /// Bit 4 pairs with command code 0x04, one above the control-flag read at 0x03.
        /// </summary>
        public override Int32 CapabilityBitIndex { get => 4; }
        protected override DeviceCommandType CommandType { get; } = DeviceCommandType.Audio;

        /**************************************************** API *************************************************/

        public IPiccoloCommand<INullResponse> CreateCommand(Boolean              setCommandFlagsToOne,
                                                                   AudioControlFlags controlFlags)
        {
            controlFlags.Sanitize();

            // The flags travel as a 16-bit word, the same width AudioGetControlFlagsCommandFactory
            // reads back.
            var flagBytes = ((UInt16)controlFlags);
            
            // The leading 0x03 counts the three bytes after it: the selector, the high flag byte
            // and the low flag byte. Convert.ToByte maps true to 1 and false to 0, so true with
            // flags 0x0102 yields 03 01 01 02.
            var subCommand = new Byte[] { 0x03,
                  Convert.ToByte(setCommandFlagsToOne),
                  flagBytes.HighByte(),
                  flagBytes.LowByte() };

            // The programming lock is required for this write.
            var command =
                new ExtendedPacketizationPiccoloCommandWithNullResponse
                (
                    PiccoloServiceType.Programming,
                    GetSubCommandBytes(subCommand),
                    isProgrammingLockRequired: true
                );

            return command;
        }
    }
}
