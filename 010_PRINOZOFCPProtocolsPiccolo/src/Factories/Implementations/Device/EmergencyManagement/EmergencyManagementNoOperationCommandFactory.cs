using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.EmergencyManagement;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.EmergencyManagement
{
    /// <summary>
    ///     A factory capable of creating a piccolo command to perform no operation.
    ///     There should be one instance of this class for each Piccolo instance for each product in use.
    /// </summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.EmergencyManagement.NoOpV1 instead.")]
    public class EmergencyManagementNoOperationCommandFactory : DeviceSubCommandFactory,
        IEmergencyManagementNoOperationCommandFactory
    {
        /// <inheritdoc />
        public override byte CommandCode { get; }

        /// <inheritdoc />
        public override int CapabilityBitIndex { get; }

        /// <inheritdoc />
        protected override DeviceCommandType CommandType { get; } = DeviceCommandType.EmergencyManagement;

        /// <inheritdoc />
        public IPiccoloCommand<INullResponse> CreateCommand()
        {
            // No arguments: the sub-command bytes hold only the service type and the command code,
            // which here is left at its default of zero.
            return new ExtendedPacketizationPiccoloCommandWithNullResponse(
                PiccoloServiceType.Programming,
                GetSubCommandBytes());
        }
    }
}
