/*
 * Sends the one-byte identification command, reads a fixed four-byte reply, logs it in hex and
 * turns it into a chip identifier.
 */
namespace PRINOZO.FCP.Protocols.DeviceNative.Ezairo
{
    using System;

    using PRINOZO.Common.ComponentFramework;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Logging;
    using PRINOZO.FCP.Programmers.Connection;
    using PRINOZO.FCP.Protocols.Commands;

    /// <summary>
    /// Asks the chip for its identification (command 0x49): four bytes back, the chip's version.
    /// </summary>
    public class EzairoSystemIdentificationCommand : IChipIdentificationCommand
    {
        private const byte SystemIdentificationCommandCode = 0x49;

        [NeedsDependency]
        private readonly IDeviceSendReceiveConnection _connection;

        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        public Tuple<ChipType, Version> GetChipIdentifier()
        {
            byte[] response = this._connection.SendAndReceive(new[] { SystemIdentificationCommandCode }, 4);
            this._logger.Debug(() => $"System identification -> {response.ToHexString(" ")}");
            return Tuple.Create(ChipType.Ezairo, new Version(response[0], response[1], response[2], response[3]));
        }
    }
}
