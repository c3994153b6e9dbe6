/*
 * Reads the application id over an exchange connection. It sends the identify code, followed in
 * the same buffer by the execute code when required, then reads 2 bytes with a raw
 * read-from-pointer command. If that yields zero, it repeats the identify and reads 4 bytes, of
 * which bytes 2 and 3 are used.
 */
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers.Connection;

namespace PRINOZO.FCP.Protocols.Commands.Implementations {
    public class ExchangeDataWirelessReadIdentifyCommand : IIdentifyCommand {
        private readonly bool _requiresExecute;

        [NeedsDependency]
        private readonly IDeviceExchangeConnection _connection;

        public ExchangeDataWirelessReadIdentifyCommand(IDeviceExchangeConnection connection, bool requiresExecute = false) {
            _connection = connection;
            _requiresExecute = requiresExecute;
        }

        public int IdentifyApplicationId() {
            return IdentifyApplicationIdAsync().AwaitSynchronously();
        }

        public async Task<int> IdentifyApplicationIdAsync() {
            // The buffer is either [0x05] or [0x05, 0x03], depending on requiresExecute.
            var identifyCommandBuffer = new[] { ReadWriteIdentifyCommand.IdentifyCommandCode }.Concat(_requiresExecute ? new[] { ControlStructureCommandExecution.ExecuteCommandCode } : new byte[0]).ToArray();
            await _connection.ExchangeDataAsync(identifyCommandBuffer, 0).ConfigureAwait(false);

            var data = await _connection.ExchangeDataAsync(WirelessRawReadCommand.GenerateReadFromPointerCommand(2).ToArray(), 2).ConfigureAwait(false);
            // A nonzero first byte is the id itself. Otherwise the second byte is scaled by 256,
            // so 0x00, 0x03 gives 768. If both are zero, the 4-byte read below follows.
            var appId = (int) data[0];
            if (appId == 0)
                appId = data[1] * 256;
            if (appId != 0)
                return appId;

            await _connection.ExchangeDataAsync(identifyCommandBuffer, 0).ConfigureAwait(false);

            data = await _connection.ExchangeDataAsync(WirelessRawReadCommand.GenerateReadFromPointerCommand(4).ToArray(), 4).ConfigureAwait(false);
            // Byte 2 is scaled by 10000, with byte 3 scaled by 16777216 as the fallback. If both
            // are zero, the method returns 0.
            appId = data[2] * 10000;
            if (appId == 0)
                appId = data[3] * 16777216;

            return appId;
        }
    }
}
