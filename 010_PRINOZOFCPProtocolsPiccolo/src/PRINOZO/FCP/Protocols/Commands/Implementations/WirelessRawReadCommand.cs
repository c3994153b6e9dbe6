/*
 * Reads raw bytes from the device's current pointer. It sends a 4-byte command and asks the
 * exchange connection for exactly the requested number of bytes back.
 */
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers.Connection;

namespace PRINOZO.FCP.Protocols.Commands.Implementations {
    public class WirelessRawReadCommand : IRawReadCommand {
        private const byte WirelessRawReadCommandCode = 0xC4;

        [NeedsDependency]
        private readonly IDeviceExchangeConnection _connection;

        public byte[] ReadFromPointer(ushort length) {
            return ReadFromPointerAsync(length).AwaitSynchronously();
        }

        public Task<byte[]> ReadFromPointerAsync(ushort length) {
            return _connection.ExchangeDataAsync(GenerateReadFromPointerCommand(length), length);
        }

        /// <summary>
        /// This is static so that identify commands can build the same frame. For example, length 2
        /// gives 0xC4, 0x00, 0x00, 0x02.
        /// </summary>
        public static byte[] GenerateReadFromPointerCommand(ushort length) {
            return new[] {
                WirelessRawReadCommandCode,
                (byte) 0x00,
                length.HighByte(),
                length.LowByte()
            };
        }

    }
}
