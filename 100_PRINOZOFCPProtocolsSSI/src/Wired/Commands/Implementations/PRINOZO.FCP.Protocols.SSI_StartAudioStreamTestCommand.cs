/*
 * Starts an audio stream test by packing five settings into a payload and sending it as
 * sub-command 14 under parent command 38 through the injected sub-command executor. A separate
 * capability check reports whether the device supports this command.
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
    public class StartAudioStreamTestCommand : IStartAudioStreamCommand, ICapabilityDependentCommand
    {
        [NeedsDependency]
        private readonly IExecuteSubCommand _subCommandExecutor;
        public const byte NfmiParentCommandCode = 38;
        public const byte StartAudioStreamTestSubCommandCode = 14;

        public void StartAudioStreamTest(byte coilVoltage, byte carrierFrequencyMultiplier,
            byte deviceId, bool roleInNetwork,
            bool isBidirectionalStream)
        {
            // The payload order is fixed: coil voltage, carrier frequency multiplier, device id,
            // role, then the bidirectional flag. Convert.ToByte turns each bool into one byte, so
            // true is 1 and false is 0.
            var collectionData = new byte[]
                {
                    coilVoltage,
                    carrierFrequencyMultiplier,
                    deviceId,
                    Convert.ToByte(roleInNetwork),
                    Convert.ToByte(isBidirectionalStream)
                };

            _subCommandExecutor.ExecuteCommand(NfmiParentCommandCode, StartAudioStreamTestSubCommandCode, collectionData);
        }

        /// <summary>
        /// Returns true only when the set holds NfmiStartAudioStreamTest.
        /// </summary>
        public bool IsCommandAvailableForCapabilities(HashSet<Capability> capabilities)
        {
            return capabilities.Contains(Capability.NfmiStartAudioStreamTest);
        }
    }
}
