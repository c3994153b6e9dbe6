/*
 * Reads from a device buffer at a fixed base offset, which defaults to 0x000C. A read takes two
 * steps. First a three-byte setup command carrying the absolute address is sent and no reply is
 * read. Then the raw reader reads the requested length from that pointer. An exchange sends a
 * caller-formatted command with no reply and then reads the result from the start of the buffer.
 */
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Protocols.Commands;

namespace PRINOZO.FCP.Protocols.SSI.Marconi.Wireless.Commands {
    public class MarconiWssiGeneralPurposeBufferAccess : IGeneralPurposeBufferExchange, IGeneralPurposeBufferReader {
        private const byte ReadSetupCommandCode = 0x01;

        [NeedsDependency]
        private readonly IDeviceExchangeConnection _connection;
        [NeedsDependency]
        private readonly IRawReadCommand _reader;

        public MarconiWssiGeneralPurposeBufferAccess(IDeviceExchangeConnection connection = null, ushort generalPurposeBufferOffsetInBytes = 0x000C) {
            _connection = connection;
            GeneralPurposeBufferOffsetInBytes = generalPurposeBufferOffsetInBytes;
        }

        public ushort GeneralPurposeBufferOffsetInBytes { get; }

        public byte[] ReadFromGeneralPurposeBuffer(ushort offsetInBytes, int lengthInBytes) {
            return ReadFromGeneralPurposeBufferAsync(offsetInBytes, lengthInBytes).AwaitSynchronously();
        }
        public async Task<byte[]> ReadFromGeneralPurposeBufferAsync(ushort offsetInBytes, int lengthInBytes) {
            // The offset is relative to the buffer start. For example, base 0x000C plus 4 gives
            // 0x0010, so the setup bytes are 0x01, 0x00, 0x10.
            ushort address = (ushort)(GeneralPurposeBufferOffsetInBytes + offsetInBytes);

            byte[] setupCommand = new byte[] {
                ReadSetupCommandCode,
                address.HighByte(),
                address.LowByte(),
            };

            // This step is awaited before the read so that the pointer is set before the reader
            // uses it.
            await _connection.ExchangeDataAsync(setupCommand, 0)
                .ConfigureAwait(false);

            // The length is cast to ushort, so only lengths up to 65535 carry over unchanged.
            return await _reader.ReadFromPointerAsync((ushort)lengthInBytes)
                .ConfigureAwait(false);
        }

        public byte[] ExchangeFromGeneralPurposeBuffer(byte[] formattedCommand, int resultSize) {
            return ExchangeFromGeneralPurposeBufferAsync(formattedCommand, resultSize).AwaitSynchronously();
        }

        public async Task<byte[]> ExchangeFromGeneralPurposeBufferAsync(byte[] formattedCommand, int resultSize) {
            await _connection.ExchangeDataAsync(formattedCommand, 0)
                .ConfigureAwait(false);
            // Offset 0 here means the start of the buffer, that is, the base offset itself.
            return await ReadFromGeneralPurposeBufferAsync(0, resultSize)
                .ConfigureAwait(false);
        }
    }
}
