/*
 * Stops directionality adaptation by sending the one-byte slave command 0x14 with no payload. It
 * is offered only when the capability set contains StopBetaCoefficientsAdaptation, which is the
 * capability this code checks even though the method is named after directionality.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Commands;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    public class StopDirectionalityAdaptationCommand : IStopDirectionalityAdaptationCommand, ICapabilityDependentCommand
    {
        public const byte BFAdaptationStopCommandCode = 0x14;

        [NeedsDependency]
        private readonly ICanExecuteSlaveCommand _slaveCommandExecutor;

        public void StopAdaptationOfMicrophoneDirectionality()
        {
            _slaveCommandExecutor.ExecuteSlaveCommand(new[] { BFAdaptationStopCommandCode });
        }

        public bool IsCommandAvailableForCapabilities(HashSet<Capability> capabilities)
        {
            return capabilities.Contains(Capability.StopBetaCoefficientsAdaptation);
        }
    }
}
