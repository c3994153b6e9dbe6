/*
 * Builds the Programming-service NFMI no-operation command, which carries only the base class's
 * sub-command bytes and yields a null response. CapabilityBitIndex has no initializer or setter,
 * so it keeps the int default of 0.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.NFMI;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.NFMI
{
    /// <inheritdoc cref="INfmiNoOperationCommandFactory" />
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Nfmi.NoOpV1 instead.")]
    public class NfmiNoOperationCommandFactory : DeviceSubCommandFactory, INfmiNoOperationCommandFactory
    {
        /// <inheritdoc />
        public override byte CommandCode => 0x00;

        /// <inheritdoc />
        public override int CapabilityBitIndex { get; }

        /// <inheritdoc />
        protected override DeviceCommandType CommandType => DeviceCommandType.NearFieldMagneticInduction;

        /// <inheritdoc />
        public IPiccoloCommand<INullResponse> CreateCommand()
        {
            // Passes false as the third argument, where the other NFMI factories pass true.
            return new ExtendedPacketizationPiccoloCommandWithNullResponse(PiccoloServiceType.Programming,
                GetSubCommandBytes(), false);
        }
    }

}
