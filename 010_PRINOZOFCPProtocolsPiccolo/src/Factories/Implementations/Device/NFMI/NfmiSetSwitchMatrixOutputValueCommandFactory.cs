/*
 * Builds the NFMI command that sets one switch-matrix output pin, sub-command 0x0E with capability
 * bit 14. It carries the pin number and the value to set, and its reply carries no data.
 */
using System;
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.NFMI;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.NFMI
{
    /// <inheritdoc cref="INfmiSetSwitchMatrixOutputValueCommandFactory" />
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Nfmi.SetSwmOutputValueV1 instead.")]
    public class NfmiSetSwitchMatrixOutputValueCommandFactory : DeviceSubCommandFactory, INfmiSetSwitchMatrixOutputValueCommandFactory
    {
        /// <inheritdoc />
        public override byte CommandCode => 0x0E;

        /// <inheritdoc />
        public override int CapabilityBitIndex => 14;

        /// <inheritdoc />
        protected override DeviceCommandType CommandType => DeviceCommandType.NearFieldMagneticInduction;

        /// <inheritdoc />
        public IPiccoloCommand<INullResponse> CreateCommand(int pinNumber, bool pinValue)
        {
            // The payload is two bytes. The first is the pin number cut to its low 8 bits, so 257
            // is sent as 1. The second is 1 for true and 0 for false.
            return new ExtendedPacketizationPiccoloCommandWithNullResponse(PiccoloServiceType.Programming,
                GetSubCommandBytes(new[] { (byte)pinNumber, (byte)(pinValue ? 1 : 0) }), true);
        }
    }
}
