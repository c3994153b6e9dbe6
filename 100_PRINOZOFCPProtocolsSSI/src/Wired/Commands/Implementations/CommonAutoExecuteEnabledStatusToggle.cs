/*
 * Switches device auto-execute with one of two single-byte commands, 0x40 to enable and 0x41 to
 * disable by default. It mirrors the chosen state in the inherited status bit 0x400. The bit
 * changes only after the exchange completes, so a failed exchange leaves the recorded state as it
 * was.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Protocols.Commands;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    public class CommonAutoExecuteEnabledStatusToggle : AutoExecuteEnabledBufferFlag, IAutoExecuteEnabledStatusToggle
    {
        public readonly byte EnableAutoExecCommandCode;
        public readonly byte DisableAutoExecCommandCode;

        [NeedsDependency]
        private readonly IDeviceExchangeConnection _connection;
        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// 0x400 is the same bit as the parent's default 1 &lt;&lt; 10, passed here explicitly.
        /// </summary>
        public CommonAutoExecuteEnabledStatusToggle(byte enableAutoExecCommandCode = 0x40, byte disableAutoExecCommandCode = 0x41) : base(0x400)
        {
            EnableAutoExecCommandCode = enableAutoExecCommandCode;
            DisableAutoExecCommandCode = disableAutoExecCommandCode;
        }

        public async Task SetAutoExecuteEnabledAsync(bool enabled)
        {
            byte commandCode = enabled ? EnableAutoExecCommandCode : DisableAutoExecCommandCode;

            await _connection.ExchangeDataAsync(new[] { commandCode }, 0).ConfigureAwait(false);
            _logger.Debug(() => $"Set Auto Exec -> {enabled}");
            // Set last so that IsAutoExecuteEnabled reflects only states the device was actually
            // sent.
            IsStatusSet = enabled;
        }
    }
}
