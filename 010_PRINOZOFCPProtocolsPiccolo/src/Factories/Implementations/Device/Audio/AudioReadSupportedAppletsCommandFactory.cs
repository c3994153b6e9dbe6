/*
 * Builds the request that reads the audio applet list: sub-command 0x07, sent on the Programming
 * service with the programming lock required. The result is typed as a set of integers. Decoding
 * is left to ExtendedPacketizationPiccoloCommandReturningSetOfInts, so this factory supplies no
 * parser of its own.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.Audio
{
    using System;
    using global::System.Collections.Generic;
    using PRINOZO.FCP.Protocols.Piccolo.Commands;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
    using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Audio;

    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Audio.GetAppletsV1 instead.")]
    public class AudioReadSupportedAppletsCommandFactory
        : DeviceSubCommandFactory, IAudioReadSupportedAppletsCommandFactory
    {
        /****************************************** Constant & Static Fields ******************************************/

        /****************************************** Instance Fields ******************************************/

        /*********************************************** Properties ***********************************************/

        public override Byte CommandCode { get; } = 0x07;
        /// <summary>
        /// Bit 7 pairs with command code 0x07.
        /// </summary>
        public override Int32 CapabilityBitIndex { get; } = 7;
        protected override DeviceCommandType CommandType { get; } = DeviceCommandType.Audio;

        /**************************************************** API *************************************************/

        public IPiccoloCommand<ISet<Int32>> CreateCommand()
        {
            // No payload bytes are passed to GetSubCommandBytes, and the set-returning command
            // type is chosen to match the ISet<Int32> result.
            var command =
                new ExtendedPacketizationPiccoloCommandReturningSetOfInts
                (
                    PiccoloServiceType.Programming,
                    GetSubCommandBytes(),
                    isProgrammingLockRequired: true
                );

            return command;
        }
    }
}
