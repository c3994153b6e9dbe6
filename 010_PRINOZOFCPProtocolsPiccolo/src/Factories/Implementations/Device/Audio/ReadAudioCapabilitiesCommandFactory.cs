/*
 * Builds the read-audio-capabilities device subcommand, whose reply is decoded into a set of
 * integers. Besides the usual code and capability bit, it exposes CapabilityType.Audio.
 */
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Capabilities;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Audio;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.Audio
{
    /// <summary>
    /// Factory class for read audio capabilities command
    /// </summary>
    public class ReadAudioCapabilitiesCommandFactory:
        DeviceSubCommandFactory,
        IReadAudioCapabilitiesCommandFactory
    {
        /// <inheritdoc />
        public IPiccoloCommand<ISet<int>> CreateCommand()
        {
            // There is no payload, so the bytes come from the DeviceSubCommandFactory base alone.
            var command = GetSubCommandBytes();

            // Unlike the start and stop audio commands, this read is sent without the programming
            // lock. ExtendedPacketizationPiccoloCommandReturningSetOfInts does the reply parsing.
            return new ExtendedPacketizationPiccoloCommandReturningSetOfInts(
                PiccoloServiceType.Programming,
                command,
                isProgrammingLockRequired: false);
        }

        /// <inheritdoc />
        public override byte CommandCode { get; } = 1;

        /// <inheritdoc />
        public override int CapabilityBitIndex { get; } = 1;

        /// <inheritdoc />
        public CapabilityType CapabilityType { get; } = CapabilityType.Audio;

        /// <inheritdoc />
        protected override DeviceCommandType CommandType { get; } = DeviceCommandType.Audio;
    }
}
