/*
 * Ends the running GAP procedure with a single request and reads its two-byte result code; the
 * request sends no payload, and the result returns none.
 */
using System;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.CommandIds;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Serial.Utilities;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands.Gap
{
    public class EndGapProcedureCommand : CommandWithImmediateResponse
    {
        public EndGapProcedureCommand()
            : base(CommandClassId.GenericAccessProfile, (byte)GapCommand.EndProcedure, true)
        {
        }

        public override int ParseImmediateResponseReturnValues(in BluegigaMessage response, out bool requestSucceeded, out ReadOnlyMemory<byte> resultPayloadIfAny)
        {
            resultPayloadIfAny = default;
            var responseCode = response.Payload.ParseIntegerFromSpan(2, true);
            // The wrong-state code 0x0181 also counts as success, so a call made in that state is
            // not reported as failed; the raw code is still returned.
            requestSucceeded = responseCode == 0 || responseCode == (int)ProtocolErrorId.ProgrammerInWrongState;
            return responseCode;
        }
    }
}
