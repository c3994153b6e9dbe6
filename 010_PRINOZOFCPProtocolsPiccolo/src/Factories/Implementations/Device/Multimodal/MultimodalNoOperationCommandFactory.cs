/*
 * Builds the multimodal no-operation command, sub-command 0x00 with capability bit 0. It sends no
 * payload and its reply carries no data to decode.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Multimodal;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Multimodal;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.Multimodal
{
    /// <inheritdoc cref="IMultimodalNoOperationCommandFactory" />
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.Multimodal.NoOpV1 instead.")]
    public class MultimodalNoOperationCommandFactory : DeviceSubCommandFactory, IMultimodalNoOperationCommandFactory
    {
        /// <inheritdoc />
        public override byte CommandCode => 0x00;

        /// <inheritdoc />
        public override int CapabilityBitIndex => 0;

        /// <inheritdoc />
        protected override DeviceCommandType CommandType => DeviceCommandType.Multimodal;

        /// <inheritdoc />
        public IPiccoloCommand<INullResponse> CreateCommand()
        {
            // GetSubCommandBytes gets no payload argument, and the null-response command needs no
            // decode callback.
            return new ExtendedPacketizationPiccoloCommandWithNullResponse(PiccoloServiceType.Programming, GetSubCommandBytes(), false);
        }
    }
}
