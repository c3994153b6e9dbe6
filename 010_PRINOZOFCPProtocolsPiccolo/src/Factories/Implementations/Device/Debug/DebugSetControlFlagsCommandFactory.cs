/*
 * Builds the request that sets or clears debug control flags, sub-command 0x04. Its payload layout
 * matches the audio set-control-flags factory: a length byte of 3, a selector byte from
 * setCommandFlagsToOne, and the sanitized 16-bit flag word, high byte first. It is sent on the
 * Programming service with the programming lock required.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.Debug
{
    #region Using Directives

    using System;

    using PRINOZO.Common.Extensions.System;
    using PRINOZO.FCP.Protocols.Piccolo.Commands;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
    using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Debug;

    #endregion

    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Debug.SetControlFlagsV1 instead.")]
    public class DebugSetControlFlagsCommandFactory : DeviceSubCommandFactory, IDebugSetControlFlagsCommandFactory
    {
        /****************************************** Constant & Static Fields ******************************************/

        /****************************************** Instance Fields ******************************************/

        /*********************************************** Properties ***********************************************/

        public override Byte CommandCode { get; } = 0x04;
        /// <summary>
        /// Bit 4 pairs with command code 0x04.
        /// </summary>
        public override Int32 CapabilityBitIndex { get; } = 4;
        protected override DeviceCommandType CommandType { get; } = DeviceCommandType.Debug;

        /**************************************************** API *************************************************/

        public IPiccoloCommand<INullResponse> CreateCommand(Boolean              setCommandFlagsToOne,
                                                                   DebugControlFlags controlFlags)
        {
            controlFlags.Sanitize();

            // The flags are sent as a 16-bit word split into two bytes.
            var flagBytes = ((UInt16)controlFlags);
            
            // 0x03 counts the selector and the two flag bytes; clearing flags 0x0004 gives 03 00
            // 00 04.
            var subCommand = new Byte[] { 0x03,
                  Convert.ToByte(setCommandFlagsToOne),
                  flagBytes.HighByte(),
                  flagBytes.LowByte() };

            // Unlike the other debug commands shown, this write requires the programming lock.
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
