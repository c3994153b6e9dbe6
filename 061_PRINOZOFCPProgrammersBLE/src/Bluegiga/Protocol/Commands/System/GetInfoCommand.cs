using System;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Serial.Transport;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands.System
{
    /// <summary>
    ///     Implements the Get Info System command, this returns information about the device's programmer firmware version
    /// </summary>
    public class GetInfoCommand : CommandWithImmediateResponse, IGetProgrammerInfoCommand
    {
        /// <summary>
        ///     A command agent instance
        /// </summary>
        private readonly IBluegigaCommandTransactionAgent _agent;

        /// <summary>
        ///     CTor
        /// </summary>
        /// <param name="agent"></param>
        public GetInfoCommand(IBluegigaCommandTransactionAgent agent) : base(CommandClassId.System, 0x08)
        {
            // The agent is required; a null agent is rejected at construction rather than at the
            // first call.
            _agent = agent.ThrowIfNull();
        }

        /// <summary>
        ///     Get the programmer info from the connected Bluegiga device.
        /// </summary>
        /// <returns>
        ///     A GetProgrammerInfoResponse containing the version of the Bluegiga device's programmer firmware (not to be
        ///     confused with application/runtime firmware)
        /// </returns>
        public async Task<GetProgrammerInfoResponse> GetProgrammerInfoAsync()
        {
            // The immediate-response payload returned here is the one produced by
            // ParseImmediateResponseReturnValues below.
            var transactionResult = await _agent.ExecuteSynchronousCommandAsync(this).ConfigureAwait(false);

            // The response constructor throws if fewer than GetProgrammerInfoResponse.Length (12)
            // bytes came back.
            var response =
                new GetProgrammerInfoResponse(transactionResult.OptionalImmediateResponsePayload.Span);
            return response;
        }

        /// <inheritdoc />
        public override int ParseImmediateResponseReturnValues(in BluegigaMessage response, out bool requestSucceeded,
            out ReadOnlyMemory<byte> resultPayloadIfAny)
        {
            // The reply carries no status code, so it is always treated as success.
            requestSucceeded = true;

            //all the payload except the 4 byte header
            resultPayloadIfAny = response.HeaderAndMessageBytes[4..];
            // The raw bytes after the 4-byte header are used, not Payload, so all version fields
            // start at offset 0 of the result.
            return 0;
        }
    }
}
