/*
 * Starts a tone sequence from caller-supplied raw bytes and stops it through an injected
 * IStopToneSequenceCommand. The class is marked as a hidden, unsafe command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Commands;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    [HiddenCommand(Unsafe = true)]
    public class CommonRawStartToneSequenceCommand : IStartToneSequenceCommand, ICapabilityDependentCommand
    {
        public static readonly byte StartToneSequenceCommandCode = 0x16;

        [NeedsDependency]
        private readonly ICanExecuteSlaveCommand _connection;

        [NeedsDependency]
        private readonly IStopToneSequenceCommand _stopCommand;

        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        public void StartToneViaRawStructure(byte[] toneData, bool repeating)
        {
            if (toneData == null)
            {
                throw new ArgumentNullException("toneData", "value cannot be null");
            }

            // The payload is the command code, then nine zero bytes, then toneData, so 20 bytes of
            // tone data give a 30-byte command. The second argument is the inverse of repeating.
            _connection.ExecuteSlaveCommand(new[] { StartToneSequenceCommandCode }
                    .Concat(new byte[9])
                    .Concat(toneData)
                    .ToArray(),
                !repeating);

            _logger.Debug("Starting {0}Tone", repeating ? "Repeating " : string.Empty);
        }

        public void StopTone()
        {
            // Delegates entirely to the injected stop command, adding only the log line here.
            _stopCommand.StopTone();
            _logger.Debug("Stop Tone");
        }

        public bool IsCommandAvailableForCapabilities(HashSet<Capability> capabilities)
        {
            return capabilities.Contains(Capability.StartToneSequence);
        }
    }
}
