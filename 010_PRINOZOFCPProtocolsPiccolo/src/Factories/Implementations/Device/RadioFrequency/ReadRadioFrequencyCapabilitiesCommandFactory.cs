/*
 * Builds the Programming-service command that reads which radio-frequency capabilities the device
 * reports, as a set of integers. Decoding that set is left to the set-returning command class, not
 * to this factory. CapabilityType is declared with new, so it hides the inherited member instead
 * of overriding it. Code holding the base type therefore sees the inherited value.
 */
using System;
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Capabilities;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.RadioFrequency;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.RadioFrequency
{
    /// <inheritdoc cref="IReadRadioFrequencyCapabilitiesCommandFactory" />
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.RF.GetCapabilitiesV1 instead.")]
    public class ReadRadioFrequencyCapabilitiesCommandFactory : DeviceSubCommandFactory, IReadRadioFrequencyCapabilitiesCommandFactory
    {
        /// <inheritdoc />
        public IPiccoloCommand<ISet<int>> CreateCommand()
        {
                // Passes false as the third argument, as the no-operation and high-speed-mode
                // factories do.
                return new ExtendedPacketizationPiccoloCommandReturningSetOfInts(PiccoloServiceType.Programming,
                    GetSubCommandBytes(), false);
        }

        /// <inheritdoc />
        public override byte CommandCode => 0x01;

        /// <inheritdoc />
        public override int CapabilityBitIndex => 1;

        /// <inheritdoc />
        public new CapabilityType CapabilityType { get; } = CapabilityType.RadioFrequency;

        /// <inheritdoc />
        protected override DeviceCommandType CommandType => DeviceCommandType.RadioFrequency;
    }
}
