/*
 * Control structure execution variant whose general-purpose buffer exchange sends the formatted
 * command straight through the connection's ExchangeDataAsync and returns that task, with
 * resultSize passed through unchanged. The constructor only forwards its arguments to the base,
 * defaulting the buffer offset to 0x000C and the busy timeout to 10 seconds.
 */
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    public class ControlStructureCommandExecutionV2 : PRINOZO.FCP.Protocols.Commands.Implementations.ControlStructureCommandExecution
    {
        public ControlStructureCommandExecutionV2(
                                              bool isAutoExecEnabled,
                                              ushort ssiGeneralPurposeBufferOffset = 0x000C,
                                              byte deviceBusyTimeoutSeconds = 10)
            :base(isAutoExecEnabled, ssiGeneralPurposeBufferOffset, deviceBusyTimeoutSeconds)
        {
        }

        public override Task<byte[]> ExchangeFromGeneralPurposeBufferAsync(byte[] formattedCommand, int resultSize)
        {
            return Connection.ExchangeDataAsync(formattedCommand, resultSize);
        }
    }
}
