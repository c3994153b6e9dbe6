/*
 * Builds and sends sub-commands. The injected formatting strategy creates a header from the parent
 * code, the sub-command code, the payload length and a zero offset, and the payload bytes are
 * appended after it. ExecuteCommand passes this framed buffer to the executor. ProcessCommand
 * passes it to the processor with the expected reply size and returns the processor's bytes.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Commands;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    /// <summary>
    /// A slave command that sends version spec commands
    /// to the device under test.
    /// </summary>
    public class ExecuteSubCommand : IExecuteSubCommand
    {
        [NeedsDependency]
        private readonly ICanProcessSlaveCommand _processor;

        [NeedsDependency]
        private readonly ICanExecuteSlaveCommand _executor;

        [NeedsDependency]
        private readonly ISlaveCommandFormattingStrategy _formattingStrategy;
       
        /// <inheritdoc />
        public void ExecuteCommand(byte parentCommandCode, byte subCommandCode, params byte[] slaveCommandBuffer)
        {
            var commandBuffer = CreateSlaveCommandBuffer(parentCommandCode, subCommandCode, slaveCommandBuffer);
            _executor.ExecuteSlaveCommand(commandBuffer, true);
        }

        /// <inheritdoc />
        public byte[] ProcessCommand(byte parentCommandCode, byte subCommandCode, byte[] slaveCommandBuffer, int resultSizeInBytes)
        {
            var commandBuffer = CreateSlaveCommandBuffer(parentCommandCode, subCommandCode, slaveCommandBuffer);
            return _processor.ProcessSlaveCommand(commandBuffer, resultSizeInBytes);
        }

        private byte[] CreateSlaveCommandBuffer(byte parentCommandCode, byte subCommandCode, byte[] subCommandBuffer)
        {
            // The length field is taken from the payload itself. A one-byte payload {0x01} gives
            // length 1, and the empty array that ExecuteCommand receives when no payload arguments
            // are given gives 0. A null payload fails here on Length.
            var firstPart = _formattingStrategy.CreateSlaveCommandBuffer(parentCommandCode, subCommandCode, (uint)subCommandBuffer.Length, 0x00);
            return firstPart.Concat(subCommandBuffer);
        }
    }
}
