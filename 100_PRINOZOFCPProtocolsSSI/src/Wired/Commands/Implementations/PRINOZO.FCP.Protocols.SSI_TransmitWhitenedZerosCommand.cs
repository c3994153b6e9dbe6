/*
 * Transmits whitened zeros for a given time as a radio slave command under the RFMfgTest
 * capability. The frame is radio group 0x19, sub-command 0x09 and the duration as three big-endian
 * bytes, sent expecting a response.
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
    public class TransmitWhitenedZerosCommand : ITransmitWhitenedZerosCommand, ICapabilityDependentCommand
    {
        private const byte RadioSlaveCommandCode = 0x19;
        private const byte RadioTransmitWhitenedZerosSubCommandCode = 0x09;

        [NeedsDependency]
        private readonly ICanExecuteSlaveCommand _slaveCommandExecutor;
        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        public virtual void TransmitWhitenedZeros(int durationInMs)
        {
            // This is the same ceiling as the modulation pattern command: 16,560,000 ms, or 4.6 h,
            // which fits the 24-bit field. Here validation runs before the log line.
            if (durationInMs > 16560000)
            {
                throw new ArgumentOutOfRangeException(nameof(durationInMs), durationInMs,
                    "Duration has to be less than or equal to 4.6 hours");
            }

            _logger.Debug("Transmitting whitened zeros");

            var slaveCommand = new byte[] { RadioSlaveCommandCode, RadioTransmitWhitenedZerosSubCommandCode };

            // A 1000 ms duration (0x0003E8) yields the five-byte frame 19 09 00 03 E8.
            slaveCommand = slaveCommand.Concat(durationInMs.To24BitBigEndianInt());

            _slaveCommandExecutor.ExecuteSlaveCommand(slaveCommand, expectResponse: true);
        }

        public bool IsCommandAvailableForCapabilities(HashSet<Capability> capabilities)
        {
            return capabilities.Contains(Capability.RFMfgTest);
        }
    }
}
