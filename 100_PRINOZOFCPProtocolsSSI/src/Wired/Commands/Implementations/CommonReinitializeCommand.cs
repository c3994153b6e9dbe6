/*
 * Reinitializes the device by building a slave command through the injected formatting strategy
 * from command code 0x22 and a preset index. It is available only with the Reinitialize
 * capability.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Commands;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    public class CommonReinitializeCommand : IReinitializeCommand, ICapabilityDependentCommand
    {
        [NeedsDependency]
        private readonly ICanExecuteSlaveCommand _connection;

        private readonly ISlaveCommandFormattingStrategy _slaveCommandFormattingStrategy;

        private const byte ReinitSlaveCommandCode = 0x22;

        public CommonReinitializeCommand(ISlaveCommandFormattingStrategy slaveCommandFormattingStrategy)
        {
            _slaveCommandFormattingStrategy = slaveCommandFormattingStrategy;
        }

        public void Reinitialize(byte newPresetIndex = 0xFF)
        {
            // The preset index, 0xFF by default, goes in the argument position that
            // CommonReadCommand uses for the memory bank ID; the length, offset and final argument
            // are all zero.
            var args = _slaveCommandFormattingStrategy.CreateSlaveCommandBuffer(ReinitSlaveCommandCode, newPresetIndex, 0, 0, 0);
            _connection.ExecuteSlaveCommand(args, false);
        }

        public bool IsCommandAvailableForCapabilities(HashSet<Capability> capabilities)
        {
            return capabilities.Contains(Capability.Reinitialize);
        }
    }
}
