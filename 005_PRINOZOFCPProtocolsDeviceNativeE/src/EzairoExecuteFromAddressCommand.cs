/*
 * Boots the DSP from a word address. It stops processing, unlocks memory access, sends an
 * execute-instruction command whose operand is the address added to a fixed base, then restarts
 * processing. Each step waits synchronously, so the method blocks until every command has
 * completed.
 */
namespace PRINOZO.FCP.Protocols.DeviceNative.Ezairo
{
    using System;
    using System.Linq;

    using PRINOZO.Common.ComponentFramework;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Logging;
    using PRINOZO.FCP.Programmers;
    using PRINOZO.FCP.Protocols.Commands;

    public class EzairoExecuteFromAddressCommand : IExecuteFromAddressCommand
    {
        private const byte ExecuteInstructionCommandCode = 0x4f;

        [NeedsDependency]
        private readonly ITaskQueue _deviceQueue;

        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        [NeedsDependency]
        private readonly IEzairoDeviceConnection _connection;

        [NeedsDependency]
        private readonly IDspSecurityModeCommand _securityModeCommand;

        [NeedsDependency]
        private readonly IDspRunningStatusToggle _runningStatusCommand;

        public void ExecuteFromAddress(uint instructionAddress)
        {
            // Addresses above 0xFFFF are rejected before anything is sent, so the device is
            // untouched on bad input.
            if (instructionAddress > EzairoProtocol.MaximumWordAddress)
            {
                throw new ArgumentOutOfRangeException(nameof(instructionAddress), instructionAddress, "Boot address must be 2-byte addressable.");
            }

            // If any of these steps throws, the later ones are skipped and processing is not
            // restarted.
            this._runningStatusCommand.DisableProcessingAsync().AwaitSynchronously();
            this._securityModeCommand.AllowMemoryAccessAsync(true).AwaitSynchronously();

            // For example, address 0x0100 gives 0x3B200100.
            uint offset = 0x3B20_0000 + instructionAddress;

            this.ExecuteInstruction(offset);

            this._runningStatusCommand.EnableProcessingAsync().AwaitSynchronously();
            this._logger.Debug("Booted CFX DSP from address {0:X}", instructionAddress);
        }

        private void ExecuteInstruction(uint instruction)
        {
            byte[] instructionCommand = { ExecuteInstructionCommandCode };
            // Four big-endian bytes follow the 0x4F code, so 0x3B200100 is sent as 4F 3B 20 01 00.
            byte[] instructionOffset = instruction.ToBigEndianBytes(4);
            this._connection.SendEzairoCommandAndUpdateStatus(instructionCommand.Concat(instructionOffset).ToArray(), this._deviceQueue);
        }
    }
}
