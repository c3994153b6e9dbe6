/*
 * Sets and transmits a five-byte modulation pattern for a given time as a radio slave command,
 * available under the RFMfgTest capability. The frame is radio group 0x19, then sub-command 0x02,
 * then the pattern, then the duration as three big-endian bytes. It is sent expecting a response.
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
    public class TransmitModulationPatternCommand : ITransmitModulationPatternCommand, ICapabilityDependentCommand
    {
        private const byte RadioSlaveCommandCode = 0x19;
        private const byte RadioTransmitModulationPatternSubCommandCode = 0x02;

        [NeedsDependency]
        private readonly ICanExecuteSlaveCommand _slaveCommandExecutor;
        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        public virtual void TransmitModulationPattern(byte[] pattern, int durationInMs)
        {
            // This is logged before validation, so the message also appears for input that is then
            // rejected.
            _logger.Debug("Set and transmit modulation pattern");

            if (pattern == null || pattern.Length != 5)
            {
                throw new ArgumentException("Modulation pattern has to be a byte array of length 5", nameof(pattern));
            }

            // 16,560,000 ms is 4.6 h (4.6 × 3,600,000) and is below 16,777,215, the largest 24-bit
            // value, so it fits in the three duration bytes.
            if (durationInMs > 16560000)
            {
                throw new ArgumentOutOfRangeException(nameof(durationInMs), durationInMs,
                    "Duration has to be less than or equal to 4.6 hours");
            }

            var slaveCommand = new byte[] { RadioSlaveCommandCode, RadioTransmitModulationPatternSubCommandCode};

            // For a 60000 ms duration (0x00EA60) the frame ends in 00 EA 60, giving 2 + 5 + 3 = 10
            // bytes in all.
            slaveCommand = slaveCommand.Concat(pattern).Concat(durationInMs.To24BitBigEndianInt());

            _slaveCommandExecutor.ExecuteSlaveCommand(slaveCommand, expectResponse: true);
        }

        public bool IsCommandAvailableForCapabilities(HashSet<Capability> capabilities)
        {
            return capabilities.Contains(Capability.RFMfgTest);
        }
    }
}
