/*
 * Builds the audio start-real-time-data request, sub-command 0x0E. It is sent on the Programming
 * service with the programming lock required and expects no response data.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.Audio
{
    #region Using Directives

    using System;

    using PRINOZO.FCP.Protocols.Piccolo.Commands;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
    using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Audio;

    #endregion
    
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Audio.StartRealTimeDataV1 instead.")]
    public class AudioStartRealTimeDataCommandFactory : DeviceSubCommandFactory, IAudioStartRealTimeDataCommandFactory
    {
        /****************************************** Constant & Static Fields ******************************************/

        /****************************************** Instance Fields ******************************************/

        /*********************************************** Properties ***********************************************/

        public override Byte CommandCode { get; } = 0x0E;
        /// <summary>
        /// Bit 14 pairs with command code 0x0E.
        /// </summary>
        public override Int32 CapabilityBitIndex { get; } = 14;
        protected override DeviceCommandType CommandType { get; } = DeviceCommandType.Audio;

        /**************************************************** API *************************************************/

        public IPiccoloCommand<INullResponse> CreateCommand()
        {
            // The leading 2 is the count of the two bytes after it. Those bytes are always zero
            // here, since CreateCommand takes no arguments.
            var data = new Byte[] { 2, 0, 0 };

            // The result type is INullResponse, so no decoder is attached.
            var queryCommand =
                new ExtendedPacketizationPiccoloCommandWithNullResponse
                (
                    PiccoloServiceType.Programming,
                    GetSubCommandBytes(data),
                    isProgrammingLockRequired: true
                );

            return queryCommand;
        }
    }
}
