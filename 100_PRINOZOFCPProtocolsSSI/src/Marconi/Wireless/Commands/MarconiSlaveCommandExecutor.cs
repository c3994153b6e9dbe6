/*
 * Sends an already formatted slave command to the device by putting a three-byte write-with-status
 * header in front of it and passing it to the exchange connection. The synchronous method blocks
 * on the async one. When a response is expected, two bytes are read back, stored in the status
 * buffer, and then the write-error check runs and may throw. Otherwise nothing is read back. The
 * largest command allowed is the protocol buffer size minus the header.
 */
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Protocols.BufferLength;
using PRINOZO.FCP.Protocols.Commands;

namespace PRINOZO.FCP.Protocols.SSI.Marconi.Wireless.Commands {
    public class MarconiSlaveCommandExecutor : ICanExecuteSlaveCommand {
        private const byte WriteWithStatusCommandCode = 0xC3;
        private const byte MessageCommandHeaderLength = 3;

        [NeedsDependency]
        private readonly IDeviceExchangeConnection _connection;
        [NeedsDependency]
        private readonly IStatusBuffer _status;
        [NeedsDependency]
        private readonly IHasWriteErrorOccurredStatus _hasWriteErrorOccurredStatus;
        [NeedsDependency]
        private readonly IProtocolBufferLengthTrait _ssiBuffer;

        public MarconiSlaveCommandExecutor(IDeviceExchangeConnection connection = null) {
            _connection = connection;
        }

        public void ExecuteSlaveCommand(byte[] formattedSlaveCommand, bool expectResponse = true) {
            ExecuteSlaveCommandAsync(formattedSlaveCommand, expectResponse).AwaitSynchronously();
        }

        public async Task ExecuteSlaveCommandAsync(byte[] formattedSlaveCommand, bool expectResponse = true) {
            // The header takes three bytes of the buffer, so a 64-byte buffer takes commands of at
            // most 61 bytes.
            if (formattedSlaveCommand.Length > SlaveCommandBufferLength) {
                throw new System.InvalidOperationException("Specified slave command is too large.");
            }
            // The header is the command code followed by the fixed bytes 0x00, 0x02, and the slave
            // command bytes follow unchanged.
            byte[] request = new byte[] {
                WriteWithStatusCommandCode,
                0x00,
                0x02
            }.Concat(formattedSlaveCommand);

            if (expectResponse == true) {
                byte[] rawslaveResponse = await _connection.ExchangeDataAsync(request, 2)
                    .ConfigureAwait(false);
                // The two status bytes are stored before the write-error check is called.
                _status.SetBufferState(rawslaveResponse);
                _hasWriteErrorOccurredStatus.ThrowIfWriteErrorOccurred();
            }
            else {
                await _connection.ExchangeDataAsync(request, 0)
                    .ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Worked example: a buffer count of 64 gives 64 - 3 = 61.
        /// </summary>
        public int SlaveCommandBufferLength => _ssiBuffer.BufferByteCount - MessageCommandHeaderLength;
    }
}
