/*
 * Builds a Programming-service command that powers the device off, with a flag that chooses
 * whether to enter ship mode. No decoder is supplied because the result carries no data.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.System
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.PowerOffV1 instead.")]
    public class SystemPowerOffCommandFactory : DeviceSubCommandFactory, ISystemPowerOffCommandFactory
    {
        public override byte CommandCode => 0x1C;
        /// <summary>
        /// This index comes from AddressRange.GetBitCount rather than matching the command code.
        /// </summary>
        public override int CapabilityBitIndex => AddressRange.GetBitCount(4, 3);
        protected override DeviceCommandType CommandType { get; } = DeviceCommandType.System;

        public IPiccoloCommand<INullResponse> CreateCommand(bool enterShipMode)
        {
            // The payload is a fixed 0x01 followed by the flag. Convert.ToByte gives 1 for true
            // and 0 for false.
            var parameters = new List<byte>
            {
                0x01,
                Convert.ToByte(enterShipMode)
            };

            return new ExtendedPacketizationPiccoloCommandWithNullResponse(PiccoloServiceType.Programming,GetSubCommandBytes(parameters), false);
        }
    }
}
