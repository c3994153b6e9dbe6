using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.EmergencyManagement;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.EmergencyManagement
{
    /// <summary>
    ///     A factory capable of creating a piccolo command to set the control flags.
    ///     There should be one instance of this class for each Piccolo instance for each product in use.
    /// </summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.EmergencyManagement.SetControlFlagsV1 instead.")]
    public class EmergencyManagementSetControlFlagsCommandFactory : DeviceSubCommandFactory,
        IEmergencyManagementSetControlFlagsCommandFactory
    {
        /// <inheritdoc />
        public override byte CommandCode { get; } = 0x04;

        /// <inheritdoc />
        public override int CapabilityBitIndex { get; } = 0x04;

        /// <inheritdoc />
        protected override DeviceCommandType CommandType { get; } = DeviceCommandType.EmergencyManagement;

        /// <inheritdoc />
        public IPiccoloCommand<INullResponse> CreateCommand(
            bool setCommandFlagsToOne,
            EmergencyManagementControlFlags controlFlags)
        {
            // The flags are sent high byte first, after the length 3 and the set-or-clear byte.
            var controlFlagsAsUInt16 = (ushort)controlFlags;
            var subCommandBytes = new byte[]
            {
                3,
                Convert.ToByte(setCommandFlagsToOne),
                controlFlagsAsUInt16.HighByte(),
                controlFlagsAsUInt16.LowByte()
            };

            // The boolean passed here differs from the enqueue command, which omits it.
            return new ExtendedPacketizationPiccoloCommandWithNullResponse(
                PiccoloServiceType.Programming,
                GetSubCommandBytes(subCommandBytes),
                true);
        }
    }
}
