/*
 * Sends a formatted slave command behind a seven-byte write-with-response header and returns the
 * device's reply. The command length and the requested result size are both checked against the
 * protocol buffer size minus that header. The result size is written into the header as a
 * big-endian 16-bit value. The synchronous method blocks on the async one.
 */
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Protocols.BufferLength;
using PRINOZO.FCP.Protocols.Commands;

namespace PRINOZO.FCP.Protocols.SSI.Marconi.Wireless.Commands {
    public class MarconiSlaveCommandProcessor : ICanProcessSlaveCommand {
        private const byte WriteWithResponseAddrCommandCode = 0xC1;
        private const byte MessageCommandHeaderLength = 7;

        [NeedsDependency]
        private readonly IDeviceExchangeConnection _connection;
        [NeedsDependency]
        private readonly IProtocolBufferLengthTrait _ssiBuffer;

        public MarconiSlaveCommandProcessor(IDeviceExchangeConnection connection = null) {
            _connection = connection;
        }

        public int SlaveCommandBufferLength => _ssiBuffer.BufferByteCount - MessageCommandHeaderLength;

        public byte[] ProcessSlaveCommand(byte[] formattedSlaveCommand, int resultSize) {
            return ProcessSlaveCommandAsync(formattedSlaveCommand, resultSize).AwaitSynchronously();
        }

        public Task<byte[]> ProcessSlaveCommandAsync(byte[] formattedSlaveCommand, int resultSize) {
            if (formattedSlaveCommand.Length > SlaveCommandBufferLength) {
                throw new System.InvalidOperationException("Specified slave command is too large.");
            }
            // Because of this check the ushort cast below cannot overflow for a non-negative size.
            if (resultSize > SlaveCommandBufferLength) {
                throw new System.InvalidOperationException("Specified resultSize is too large.");
            }
            ushort processResultBufferSize = (ushort)resultSize;

            // The header is the command code, the fixed bytes 0x00, 0x02, 0x00, 0x0C, and the
            // result size high byte first. For example, a resultSize of 4 gives 0x00, 0x04.
            byte[] request = new byte[] {
                WriteWithResponseAddrCommandCode,
                0x00,
                0x02,
                0x00,
                0x0C,
                processResultBufferSize.HighByte(),
                processResultBufferSize.LowByte(),
            }.Concat(formattedSlaveCommand);

            // The exchange task is returned without awaiting it, and the connection reads back
            // exactly resultSize bytes.
            return _connection.ExchangeDataAsync(request, resultSize);
        }
    }
}
