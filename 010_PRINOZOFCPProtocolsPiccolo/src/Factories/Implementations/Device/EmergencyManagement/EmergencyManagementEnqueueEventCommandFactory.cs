using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.EmergencyManagement;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.EmergencyManagement;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.EmergencyManagement
{
    /// <summary>
    ///     A factory capable of creating a piccolo command to enqueue an emergency management event.
    ///     There should be one instance of this class for each Piccolo instance for each product in use.
    /// </summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.EmergencyManagement.PostEventV1 instead.")]
    public class EmergencyManagementEnqueueEventCommandFactory : DeviceSubCommandFactory,
        IEmergencyManagementEnqueueEventCommandFactory
    {
        /// <inheritdoc />
        public override byte CommandCode { get; } = 0x05;

        /// <inheritdoc />
        public override int CapabilityBitIndex { get; } = 0x5;

        /// <inheritdoc />
        protected override DeviceCommandType CommandType { get; } = DeviceCommandType.EmergencyManagement;

        /// <inheritdoc />
        public IPiccoloCommand<INullResponse> CreateCommand(
            EmergencyManagementEventCode eventCode,
            bool playIndicator)
        {
            // Length 2 counts the event code and the play-indicator byte; the flag is sent as 0 or
            // 1.
            var subCommandBytes = new byte[] { 0x02, (byte)eventCode, Convert.ToByte(playIndicator) };
            return new ExtendedPacketizationPiccoloCommandWithNullResponse(
                PiccoloServiceType.Programming,
                GetSubCommandBytes(subCommandBytes));
        }
    }
}
