using System;
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Capabilities;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.EmergencyManagement;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.EmergencyManagement
{
    /// <summary>
    ///     A factory capable of creating a piccolo command to read the emergency management capabilities.
    ///     There should be one instance of this class for each Piccolo instance for each product in use.
    /// </summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.EmergencyManagement.GetCapabilitiesV1 instead.")]
    public class ReadEmergencyManagementCapabilitiesCommandFactory : DeviceSubCommandFactory,
        IReadEmergencyManagementCapabilitiesCommandFactory
    {
        /// <inheritdoc />
        public override byte CommandCode { get; } = 0x01;

        /// <inheritdoc />
        public override int CapabilityBitIndex { get; } = 0x01;

        /// <inheritdoc />
        public CapabilityType CapabilityType { get; } = CapabilityType.EmergencyManagement;

        /// <inheritdoc />
        protected override DeviceCommandType CommandType { get; } = DeviceCommandType.EmergencyManagement;

        /// <inheritdoc />
        public IPiccoloCommand<ISet<int>> CreateCommand()
        {
            // The reply is decoded as a set of integer capability indices.
            return new ExtendedPacketizationPiccoloCommandReturningSetOfInts(
                PiccoloServiceType.Programming,
                GetSubCommandBytes());
        }
    }
}
