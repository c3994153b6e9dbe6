/*
 * Builds the Programming-service command that injects a message over NFMI, with no reply data
 * expected. The argument block is a fixed ten bytes: a flag for the toRadio choice, then the
 * message.
 */
using System;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.NFMI;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.NFMI
{
    /// <inheritdoc cref="INfmiInjectMessageCommandFactory" />
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Nfmi.InjectMessageV1 instead.")]
    public class NfmiInjectMessageCommandFactory: DeviceSubCommandFactory, INfmiInjectMessageCommandFactory
    {

        /// <inheritdoc />
        public override byte CommandCode => 0x06;

        /// <inheritdoc />
        protected override DeviceCommandType CommandType => DeviceCommandType.NearFieldMagneticInduction;

        /// <inheritdoc />
        public IPiccoloCommand<INullResponse> CreateCommand(bool toRadio, byte[] message)
        {
            // Bytes the message does not cover stay zero, so a 4-byte message leaves bytes 5–9 at
            // zero. Array.Copy throws if message is null or longer than nine bytes.
            var commandAid = new byte[10];
            // Convert.ToByte maps true to 1 and false to 0.
            commandAid[0] = Convert.ToByte(toRadio);
            Array.Copy(message, 0, commandAid, 1, message.Length);
            return new ExtendedPacketizationPiccoloCommandWithNullResponse(PiccoloServiceType.Programming,
                GetSubCommandBytes(commandAid), true);
        }

        /// <inheritdoc />
        public override int CapabilityBitIndex { get; } = 6;

    }

}
