/*
 * Starts a carrier detection test by serialising its three parameters into a seven-byte payload
 * and sending it as sub-command 1 under parent command 38. It logs that the test started once the
 * send returns. Availability depends on the NfmiStartCarrierDetectionTest capability.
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
    public class StartCarrierDetectionTestCommand : IStartCarrierDetectionTestCommand, ICapabilityDependentCommand
    {
        public const byte StartCdTestSubCommandCode = 1;
        public const byte NfmiParentCommandCode = 38;

        [NeedsDependency]
        private readonly IExecuteSubCommand _executeSubCommand;
        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        public void StartCarrierDetectionTest(uint testDuration, byte sniffInterval, ushort testStartupDelay)
        {
            // The capacity is 4 + 2 + 1 = 7, the exact payload size: four duration bytes, one
            // sniff interval byte and two startup delay bytes.
            var commandData = new List<byte>(sizeof(uint) + sizeof(ushort) + 1);
            // The duration goes first as four big-endian bytes, so 1000 (0x3E8) becomes 00 00 03
            // E8.
            commandData.AddRange(testDuration.ToBigEndianBytes(sizeof(uint)));
            commandData.Add(sniffInterval);
            // The startup delay is written high byte first, so 500 (0x01F4) becomes 01 F4.
            commandData.Add(testStartupDelay.HighByte());
            commandData.Add(testStartupDelay.LowByte());

            _executeSubCommand.ExecuteCommand(
                NfmiParentCommandCode,
                StartCdTestSubCommandCode,
                commandData.ToArray());
            
            // This is logged only after ExecuteCommand returns, so a send that throws leaves no
            // start message.
            _logger.Debug("Started Carrier Detection Test.");
        }

        public bool IsCommandAvailableForCapabilities(HashSet<Capability> capabilities)
        {
            return capabilities.Contains(Capability.NfmiStartCarrierDetectionTest);
        }
    }
}
