/*
 * Builds the same echo frame as WirelessEchoCommandV1 using LINQ, and trims the reply to the
 * payload.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;
using System;
using System.Linq;

namespace PRINOZO.FCP.Protocols.SSI.Wireless.Commands
{
    /// <summary>
    /// Wireless implementation of <see cref="IEchoCommand"/>.
    /// </summary>
    /// <seealso cref="PRINOZO.FCP.Protocols.SSI.Wired.Commands.IEchoCommand" />
    public class WirelessEchoCommandV2 : IEchoCommand
    {
        /// <summary>
        /// The connection
        /// </summary>
        [NeedsDependency]
        private readonly IDeviceExchangeConnection _connection;

        /// <summary>
        /// The logger
        /// </summary>
        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        /// <inheritdoc />
        public byte[] DeviceEcho(byte[] data)
        {
            // Null is rejected before any exchange.
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            // The frame is the V1 echo code, a zero byte, a two-byte length of header plus data,
            // then the data. For 2 data bytes the length is 6.
            var echoHeader = new[] { WirelessEchoCommandV1.CommandCode, (byte)0x00 }.Concat((4 + data.Length).ToBigEndianBytes(2)).Concat(data).ToArray();
            var response = _connection.ExchangeData(echoHeader, echoHeader.Length);

            _logger.Debug(() => $"Echo -> {data.ToHexString(" ")}");
            // Skip and Take tolerate a short reply by returning fewer bytes instead of throwing,
            // and they drop anything past the payload.
            return response.Skip(4).Take(data.Length).ToArray();
        }
    }
}
