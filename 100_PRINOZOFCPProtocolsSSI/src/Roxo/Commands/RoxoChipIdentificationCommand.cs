/*
 * Reads the chip identifier by sending one command byte over the exchange connection, reading a
 * two-byte reply, logging it in hex and turning it into a Roxo chip type with a version.
 */
namespace PRINOZO.FCP.Protocols.SSI.Roxo.Commands
{
    using System;
    using FCP.Protocols.Commands;
    using FCP.Programmers.Connection;
    using Common.ComponentFramework;
    using Common.Extensions.System;
    using Common.Logging;

    public class RoxoChipIdentificationCommand : IChipIdentificationCommand
    {
        private const byte ChipIdentificationCommandCode = 0x0c;
        private const int IdentifierSizeBytes = 2;

        [NeedsDependency]
        private readonly IDeviceExchangeConnection _connection;

        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        public Tuple<ChipType, Version> GetChipIdentifier()
        {
            var response = _connection.ExchangeData(new[] { ChipIdentificationCommandCode }, IdentifierSizeBytes);

            _logger.Debug(() => "Get Chip ID -> " + response.ToHexString(" "));

            // The second reply byte becomes the major number and the first the minor, so a reply
            // of 05 02 yields version 2.5.
            return Tuple.Create(ChipType.Roxo, new Version(response[1], response[0]));
        }
    }
}
