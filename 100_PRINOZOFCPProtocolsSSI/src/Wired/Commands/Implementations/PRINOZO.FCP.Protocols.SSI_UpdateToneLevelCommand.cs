/*
 * Changes the level of a playing tone by exchanging two bytes, command 0x09 and the level,
 * directly with the device. The level range matches the start tone command, and availability
 * depends on the UpdateTone capability.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Programmers.Connection;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    public class UpdateToneLevelCommand : IUpdateToneLevelCommand, ICapabilityDependentCommand
    {
        private const byte CommandCode = 0x09;

        [NeedsDependency]
        private readonly IDeviceExchangeConnection _connection;
        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        public void UpdateToneLevel(byte level)
        {
            // The level is checked before sending, so a level of 0 or 96 throws and nothing is
            // exchanged.
            if (level < 1 || level > 95)
            {
                throw new ArgumentOutOfRangeException(nameof(level), @"Level can only be in the range: 1 <= level <= 95");
            }

            _connection.ExchangeData(new[] { CommandCode, level });
            // This runs only after the exchange returns.
            _logger.Debug($"Setting tone level to {level} db");
        }

        public bool IsCommandAvailableForCapabilities(HashSet<Capability> capabilities)
        {
            return capabilities.Contains(Capability.UpdateTone);
        }
    }
}
