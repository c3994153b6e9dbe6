/*
 * Sends a single abort byte to the device through the exchange connection, then writes a debug log
 * entry. The command byte is 0x52 unless the constructor is given another value. The constructor
 * sets only that byte. The connection and logger fields carry NeedsDependency and are never
 * assigned here, so both must be filled before AbortInitializationAsync runs.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Protocols;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    public class AbortFeedbackCancellerCommand : IAbortFeedbackCancellerCommand
    {
        public const byte DefaultAbortInitializationCommandCode = 0x52;

        private readonly byte _abortInitializationCommandCode;
        [NeedsDependency]
        private readonly IDeviceExchangeConnection _exchange;
        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        public AbortFeedbackCancellerCommand(byte abortInitializationCommandCode = DefaultAbortInitializationCommandCode)
        {
            _abortInitializationCommandCode = abortInitializationCommandCode;
        }

        public virtual async Task AbortInitializationAsync()
        {
            // The zero second argument is the same value the auto-execute toggle passes with its
            // one-byte commands.
            await _exchange.ExchangeDataAsync(new[] { _abortInitializationCommandCode }, 0).ConfigureAwait(false);
            _logger.Debug("Abort TalnoMex");
        }
    }
}
