/*
 * Echoes bytes through the device by wrapping them in a four-byte header and returning the payload
 * part of the reply.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;
using System;

namespace PRINOZO.FCP.Protocols.SSI.Wireless.Commands
{
    /// <summary>
    /// Wireless implementation of <see cref="IEchoCommand"/>.
    /// </summary>
    /// <seealso cref="PRINOZO.FCP.Protocols.SSI.Wired.Commands.IEchoCommand" />
    public class WirelessEchoCommandV1 : IEchoCommand
    {
        /// <summary>
        /// The command code for echo.
        /// </summary>
        public static readonly byte CommandCode = 0xC0;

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
            // The length field counts the header plus the payload. For 3 data bytes it is 7,
            // written big-endian as 0x00 0x07. A null data argument throws here, before anything
            // is sent.
            var echoBlockLength = data.Length + 4;
            var exchangeData = new byte[data.Length + 4];

            exchangeData[0] = CommandCode;
            exchangeData[1] = 0x00;
            exchangeData[2] = ((ushort)echoBlockLength).HighByte();
            exchangeData[3] = ((ushort)echoBlockLength).LowByte();

            Array.Copy(data, 0, exchangeData, 4, data.Length);
            // The full frame length is requested back, so the reply is expected to mirror the
            // header and payload.
            var response = _connection.ExchangeData(exchangeData, exchangeData.Length);
            var result = new byte[data.Length];
            // Everything after the header is copied into a buffer sized to the input. A longer
            // reply makes Array.Copy throw, and a shorter one leaves trailing zeros.
            Array.Copy(response, 4, result, 0, response.Length - 4);

            _logger.Debug(() => $"Echo -> {data.ToHexString(" ")}");
            return result;
        }
    }
}
