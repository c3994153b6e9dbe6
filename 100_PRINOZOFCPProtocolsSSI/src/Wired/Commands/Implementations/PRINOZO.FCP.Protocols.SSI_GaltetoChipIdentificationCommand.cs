/*
 * Reads a four-byte chip identifier from the device over a raw exchange and turns it into a chip
 * type and version pair. One command byte is sent and four response bytes are requested. The raw
 * bytes are logged in hex, and each byte becomes one version component.
 */
using System;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Programmers.Connection;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    public class GaltetoChipIdentificationCommand : IChipIdentificationCommand
    {
        public const byte ChipIdentificationCommandCode =0x0C;

        [NeedsDependency]
        private readonly IDeviceExchangeConnection _connection;
        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        public Tuple<ChipType, Version> GetChipIdentifier()
        {
            var response = _connection.ExchangeData(new byte[] { ChipIdentificationCommandCode },
                4);

            _logger.Debug(() => string.Format(System.Globalization.CultureInfo.InvariantCulture,
                "Get Chip ID -> {0}", response.ToHexString(" ")));

            return Tuple.Create(ChipType.Ezairo,
                new Version(response[0],
                    response[1],
                    response[2],
                    response[3]));
        }
    }
}
