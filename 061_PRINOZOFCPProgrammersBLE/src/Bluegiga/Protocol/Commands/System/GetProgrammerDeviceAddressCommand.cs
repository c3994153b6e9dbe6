using System;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Serial.Transport;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands.System
{
    /// <summary>
    ///     BLE command to get the bluegiga device's bluetooth mac address, exposed publicly via the
    ///     IGetProgrammerDeviceAddressCommand
    /// </summary>
    internal class GetProgrammerDeviceAddressCommand : CommandWithImmediateResponse,
        IGetProgrammerDeviceAddressCommand
    {
        /// <summary>
        ///     expected size of BLE device address
        /// </summary>
        private const int BleDeviceAddressLength = 6;

        /// <summary>
        ///     A command structure for executing synchronous commands
        /// </summary>
        private readonly IBluegigaCommandTransactionAgent _transactionAgent;

        /// <summary>
        ///     CTor
        /// </summary>
        /// <param name="transactionAgent"></param>
        public GetProgrammerDeviceAddressCommand(IBluegigaCommandTransactionAgent transactionAgent) : base(
            CommandClassId.System, 0x02)
        {
            // The agent is required; a null agent is rejected at construction.
            _transactionAgent = transactionAgent.ThrowIfNull();
        }

        /// <inheritdoc />
        public override int ParseImmediateResponseReturnValues(in BluegigaMessage response,
            out bool requestSucceeded,
            out ReadOnlyMemory<byte> resultPayloadIfAny)
        {
            requestSucceeded = true;
            // Only the last 6 payload bytes are taken as the address; any bytes before them are
            // ignored.
            resultPayloadIfAny = response.GetPayloadAsReadOnlyMemoryFromEndOfPayloadOffset(BleDeviceAddressLength);
            return 0;
        }

        /// <summary>
        ///     Synchronously execute the this command and return the ble mac address of the connected bluegiga device
        /// </summary>
        /// <returns></returns>
        public async Task<DeviceAddress> ReadProgrammerDeviceAddressAsync()
        {
            // The returned payload is the 6-byte slice selected in
            // ParseImmediateResponseReturnValues.
            var transactionResult = await _transactionAgent.ExecuteSynchronousCommandAsync(this).ConfigureAwait(false);
            // The byte order is reversed before building the DeviceAddress. For example, received
            // bytes 01 02 03 04 05 06 become 06 05 04 03 02 01.
            return new DeviceAddress(transactionResult.OptionalImmediateResponsePayload.ToArray().Reverse()
                .ToArray());
        }
    }
}
