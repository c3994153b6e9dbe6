/*
 * Identifies the chip by sending command 0x0C over the exchange connection, reading four bytes and
 * logging them as hex at debug level.
 */
using System;

using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Protocols.Commands;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    /// <exclude />
    public class MorseChipIdentificationCommand : IChipIdentificationCommand
    {
        private const byte GetChipIdCommandCode = 0x0C;

        [NeedsDependency]
        private readonly IDeviceExchangeConnection _connection = null;

        [NeedsDependency]
        private readonly ICategorizedLogger _logger = null;

        public Tuple<ChipType, Version> GetChipIdentifier()
        {
            byte[] response = this._connection.ExchangeData(new byte[] { GetChipIdCommandCode }, 4);

            this._logger.Debug(() => FormattableString.Invariant($"Get Chip ID -> {response.ToHexString(" ")}"));

            // The chip type is always Ezairo and the major version is always 3. Bytes 1 to 3
            // become the minor, build and revision numbers, and byte 0 is only logged. For the
            // response 00 01 02 03 the result is version 3.1.2.3.
            return Tuple.Create(ChipType.Ezairo, new Version(3, response[1], response[2], response[3]));
        }
    }
}
