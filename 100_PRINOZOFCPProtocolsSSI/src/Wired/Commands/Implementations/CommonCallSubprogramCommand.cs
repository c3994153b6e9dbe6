/*
 * Tells the device to call a subprogram at a 16-bit address. It builds a slave command header with
 * the formatting strategy, appends the address as two bytes with the high byte first, and sends
 * the result through the executor with the flag false. CallSubprogram blocks the caller until the
 * async version finishes, so both share one code path.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.Common.Logging;
using static PRINOZO.Common.Extensions.System.TaskExtensions;
using static PRINOZO.Common.Extensions.System.UInt16Extensions;
using static PRINOZO.Common.Extensions.System.CollectionExtensions;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    public class CommonCallSubprogramCommand : ICallSubprogramCommand
    {
        public const byte CallSubprogramCommandCode = 0x07;

        private readonly byte _callSubprogramCommandCode;
        [NeedsDependency]
        private readonly ICanExecuteSlaveCommand _connection;
        [NeedsDependency]
        private readonly ICategorizedLogger _logger;
        private readonly ISlaveCommandFormattingStrategy _slaveCommandFormattingStrategy;

        public CommonCallSubprogramCommand(ISlaveCommandFormattingStrategy slaveCommandFormattingStrategy, byte commandCode = CallSubprogramCommandCode)
        {
            _slaveCommandFormattingStrategy = slaveCommandFormattingStrategy;
            _callSubprogramCommandCode = commandCode;
        }

        public void CallSubprogram(UInt16 address)
        {
            CallSubprogramAsync(address).AwaitSynchronously();
        }

        public async Task CallSubprogramAsync(UInt16 address)
        {
            // Every header field except the command code is zero. The target address is not part
            // of the header and follows it instead.
            byte[] commandBuffer = _slaveCommandFormattingStrategy.CreateSlaveCommandBuffer(_callSubprogramCommandCode, 0, 0, 0, 0);
            // Example: address 0x1234 becomes the bytes 0x12, 0x34.
            byte[] addressBytes =
                {
                    address.HighByte(), address.LowByte()
                };
            // Sent with the flag false, whereas the clear, DSP and indicator commands pass true.
            await _connection.ExecuteSlaveCommandAsync(commandBuffer.Concat(addressBytes), false).ConfigureAwait(false);
            _logger.Debug("Call Subprogram at {0}", address);
        }
    }
}
