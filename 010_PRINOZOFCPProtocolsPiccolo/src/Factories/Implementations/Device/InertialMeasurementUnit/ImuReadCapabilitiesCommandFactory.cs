/*
 * Builds the inertial measurement unit's read-capabilities device sub-command, using command code
 * 0x01 and capability bit 1. It also exposes the capability type it reports. The reply is decoded
 * by a command type that yields a set of ints, so this factory has no decoder of its own.
 */
using System;
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Capabilities;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.InertialMeasurementUnit;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.InertialMeasurementUnit
{
    /// <inheritdoc cref="IImuReadCapabilitiesCommandFactory"/>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.InertialMeasurementUnit.GetCapabilitiesV1 instead.", false)]
    public class ImuReadCapabilitiesCommandFactory : DeviceSubCommandFactory, IImuReadCapabilitiesCommandFactory
    {
        /// <inheritdoc />
        public IPiccoloCommand<ISet<int>> CreateCommand()
        {
            // With no argument, the sub-command carries no payload beyond what the base class
            // adds.
            var subCommandBytes = GetSubCommandBytes();

            // The set-of-ints command type does the reply parsing, and the third argument is
            // false.
            return new ExtendedPacketizationPiccoloCommandReturningSetOfInts(PiccoloServiceType.Programming,
                subCommandBytes, false);
        }

        /// <inheritdoc />
        public override byte CommandCode { get; } = 0x01;

        /// <inheritdoc />
        public override int CapabilityBitIndex { get; } = 1;

        /// <inheritdoc />
        public CapabilityType CapabilityType { get; } = CapabilityType.InertialMeasurementUnit;

        /// <inheritdoc />
        protected override DeviceCommandType CommandType { get; } = DeviceCommandType.InertialMeasurementUnit;
    }
}
