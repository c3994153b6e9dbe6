/*
 * Combines a write and a read in one wireless exchange. The frame is 0xC1, then the write address,
 * read address and read count as high/low byte pairs, then the data. It returns the bytes the
 * device sends back.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.BufferLength;
using PRINOZO.FCP.Programmers.Connection;
using System;
using System.Linq;

namespace PRINOZO.FCP.Protocols.SSI.Wireless.Commands
{
    public class WirelessWriteWithReadCommand : IWirelessWriteWithReadCommand
    {
        public const byte WriteWithReadCommandCode = 0xC1;
        private const byte CommandSize = 7;

        [NeedsDependency]
        private readonly IDeviceExchangeConnection _connection;

        [NeedsDependency]
        private readonly IProtocolBufferLengthTrait _ssiBuffer;

        /// <summary>
        /// Space for data is the protocol buffer size minus the 7-byte header. For example, a
        /// 64-byte buffer leaves 57 bytes for data.
        /// </summary>
        private int SlaveCommandBufferSize => _ssiBuffer.BufferByteCount - CommandSize;

        public byte[] WriteWithReadCommand(UInt16 writeAddress, byte[] data, UInt16 readAddress, UInt16 readBytes)
        {
            if (data.Length > SlaveCommandBufferSize)
            {
                throw new InvalidOperationException("Specified slave command is too large.");
            }

            // The read limit is the whole buffer size, not reduced by the header. With a 64-byte
            // buffer, up to 64 bytes can be requested.
            if (readBytes > _ssiBuffer.BufferByteCount)
            {
                throw new InvalidOperationException("Specified read bytes is too large.");
            }

            var command = new[] { WriteWithReadCommandCode, writeAddress.HighByte(), writeAddress.LowByte(), readAddress.HighByte(), readAddress.LowByte(), readBytes.HighByte(), readBytes.LowByte() }.Concat(data).ToArray();

            return _connection.ExchangeData(command, readBytes);
        }
    }
}
