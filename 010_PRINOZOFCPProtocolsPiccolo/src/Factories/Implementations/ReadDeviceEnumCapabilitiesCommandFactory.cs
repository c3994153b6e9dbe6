/*
 * Builds the three-byte get-enum-capabilities command for one enumeration definition and wraps it
 * in a command that yields a set of ints. Unlike the logging factories, it writes no debug output.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.GetEnumCapabilitiesV1 instead.", false)]
    public class ReadDeviceEnumCapabilitiesCommandFactory : IReadDeviceEnumCapabilitiesCommandFactory
    {
        public byte CommandCode { get; } = 0x0A;

        public int CapabilityBitIndex { get; } = 10;

        public IPiccoloCommand<ISet<int>> CreateCommand(DeviceQueryableEnumerationDefinitionId enumerationDefinitionId)
        {
            // The enum value is cast to ushort and split into two bytes after the code byte, so ID
            // 0x0102 gives 0A 01 02.
            var enumerationDefinitionIdRaw = (ushort)enumerationDefinitionId;
            var formattedCommand = new[]
            {
                CommandCode,
                enumerationDefinitionIdRaw.HighByte(),
                enumerationDefinitionIdRaw.LowByte()
            };

            return new ExtendedPacketizationPiccoloCommandReturningSetOfInts(PiccoloServiceType.Programming,
                formattedCommand, false);
        }
    }
}
