/*
 * Starts a tone on the device with a frequency and a level, in blocking and awaitable forms that
 * share one frame builder. Both forms validate and build the four-byte frame before sending. They
 * send it as a slave command expecting a response and log only after the send completes.
 * Availability depends on the StartTone capability.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Programmers.Connection;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    public class StartToneCommand : IStartToneCommand, ICapabilityDependentCommand
    {
        private const byte CommandCode = 0x0B;

        [NeedsDependency]
        private readonly ICanExecuteSlaveCommand _slaveCommandExecutor;
        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        public void StartTone(short frequency, byte level)
        {
            // Validation happens inside this call, so out-of-range input throws before anything
            // reaches the device.
            var commandArguments = GetCommandArguments(frequency, level);
            _slaveCommandExecutor.ExecuteSlaveCommand(commandArguments, expectResponse: true);
            _logger.Debug("Start tone {0}Hz -{1}db.", frequency, level);
        }

        public async Task StartToneAsync(short frequency, byte level)
        {
            var commandArguments = GetCommandArguments(frequency, level);
            // ConfigureAwait(false) lets the following log line run on any thread rather than on
            // the caller's context.
            await _slaveCommandExecutor.ExecuteSlaveCommandAsync(commandArguments, expectResponse: true)
                .ConfigureAwait(continueOnCapturedContext: false);
            _logger.Debug("Start tone {0}Hz -{1}db.", frequency, level);
        }

        public bool IsCommandAvailableForCapabilities(HashSet<Capability> capabilities)
        {
            return capabilities.Contains(Capability.StartTone);
        }

        /// <summary>
        /// Checks both ranges, then lays out the frame as the command byte, the frequency high
        /// byte, the frequency low byte and the level.
        /// </summary>
        private static byte[] GetCommandArguments(short frequency, byte level)
        {
            if (frequency < 0 || frequency > 9999)
            {
                throw new ArgumentOutOfRangeException(nameof(frequency), @"Frequency can only be in the range: 0 <= frequency <= 9999");
            }

            if (level < 1 || level > 95)
            {
                throw new ArgumentOutOfRangeException(nameof(level), @"Level can only be in the range: 1 <= level <= 95");
            }

            // For frequency 1000 (0x03E8) and level 40 the frame is 0B 03 E8 28. The frequency cap
            // of 9999 (0x270F) keeps the high byte at or below 0x27, so the short's sign bit is
            // never set.
            return new byte[] {CommandCode, frequency.HighByte(), frequency.LowByte(), level};
        }
    }
}
