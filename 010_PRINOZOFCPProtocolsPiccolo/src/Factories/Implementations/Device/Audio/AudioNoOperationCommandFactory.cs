/*
 * Builds the audio no-operation request: sub-command 0x00 with no payload and no response data,
 * sent on the Programming service. Unlike the audio status and control-flag commands, it does not
 * require the programming lock.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.Audio
{
    using System;
    using PRINOZO.FCP.Protocols.Piccolo.Commands;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
    using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Audio;

    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Audio.NoOpV1 instead.")]
    public class AudioNoOperationCommandFactory : DeviceSubCommandFactory, IAudioNoOperationCommandFactory
    {
        /****************************************** Constant & Static Fields ******************************************/

        /****************************************** Instance Fields ******************************************/

        /*********************************************** Properties ***********************************************/

        public override Byte CommandCode { get; } = 0x00;
        /// <summary>
        /// Code 0x00 pairs with capability bit 0.
        /// </summary>
        public override Int32 CapabilityBitIndex { get; } = 0;
        protected override DeviceCommandType CommandType { get; } = DeviceCommandType.Audio;
        
        /**************************************************** API *************************************************/

        public IPiccoloCommand<INullResponse> CreateCommand()
        {
            // No decoder is passed, because this is the null-response command variant that matches
            // the INullResponse result type.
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
