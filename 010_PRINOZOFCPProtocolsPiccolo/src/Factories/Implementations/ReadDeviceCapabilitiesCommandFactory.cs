/*
 * Builds the one-byte get-device-capabilities command (code 0x01), logs it at debug level, and
 * wraps it in ExtendedPacketizationPiccoloCommandReturningSetOfInts, which yields the result as a
 * set of ints. CapabilityType is fixed at Device.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Capabilities;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.GetCapabilitiesV1 instead.", false)]
    public class ReadDeviceCapabilitiesCommandFactory : IReadDeviceCapabilitiesCommandFactory
    {
        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        public IPiccoloCommand<ISet<int>> CreateCommand()
        {
            var formattedCommand = new[] {CommandCode};

            _logger.Debug(
                () => { return $"Creating get device capabilities command: {formattedCommand.ToHexString(" ")}."; });

            // The third argument is false, unlike in the file and RF commands.
            return new ExtendedPacketizationPiccoloCommandReturningSetOfInts(PiccoloServiceType.Programming,
                formattedCommand, false);
        }

        public byte CommandCode { get; } = 0x01;

        public int CapabilityBitIndex { get; } = 1;

        public CapabilityType CapabilityType { get; } = CapabilityType.Device;
    }
}
