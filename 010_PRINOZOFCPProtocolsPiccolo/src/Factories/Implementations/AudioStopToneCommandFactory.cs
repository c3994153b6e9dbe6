/*
 * Builds the programming-service command that stops an audio tone, expecting no response data. The
 * inherited GetSubCommandBytes supplies the payload, and the overridden CommandCode,
 * CapabilityBitIndex and CommandType are the values this factory gives that base class.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Audio;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Audio.StopToneV1 instead.", false)]
    public class AudioStopToneCommandFactory : DeviceSubCommandFactory, IAudioStopToneCommandFactory
    {
        public IPiccoloCommand<INullResponse> CreateCommand()
        {
            return new ExtendedPacketizationPiccoloCommandWithNullResponse(PiccoloServiceType.Programming,
                GetSubCommandBytes(), true);
        }

        public override byte CommandCode { get; } = 0x09;

        public override int CapabilityBitIndex { get; } = 9;

        protected override DeviceCommandType CommandType { get; } = DeviceCommandType.Audio;
    }
}
