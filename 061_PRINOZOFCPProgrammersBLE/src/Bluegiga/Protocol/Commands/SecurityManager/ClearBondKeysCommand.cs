using System;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Serial.Utilities;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands.SecurityManager
{
    /// <summary>
    ///     A command to (optionally) erase one or all existing bonds from the firmware's bond table.
    /// </summary>
    internal class ClearBondKeysCommand : CommandWithImmediateResponse, IClearBondKeysCommand
    {
        /// <summary>
        ///     Ctor
        /// </summary>
        public ClearBondKeysCommand(int? bondHandle = null) : base(CommandClassId.SecurityManager, 0x02,
            payload: new ByteRequestPayload(
                new[]
                {
                    (byte) ((bondHandle ?? 0xff) & 0xff)
                }))
        {
        }

        /// <inheritdoc />
        public override int ParseImmediateResponseReturnValues(in BluegigaMessage response,
            out bool requestSucceeded,
            out ReadOnlyMemory<byte> resultPayloadIfAny)
        {
            // Failure is the default. Only the codes listed below turn it into success.
            resultPayloadIfAny = default;
            requestSucceeded = false;

            //there is a bug in 2.4.1.  If you try to clear bonds and none exist, it
            //will actually send you back a BD_ADDR not found error.  We're going
            //to ignore that if it occurrs

            var errorCode = (ProtocolErrorId) response.Payload[..2].ParseIntegerFromSpan(2);
            // Zero and these two error codes all count as success. The raw code is still returned
            // so the caller can tell them apart.
            if (errorCode is ProtocolErrorId.InvalidParameter
                || errorCode == 0
                || errorCode == ProtocolErrorId.InvalidConnectionHandle)
            {
                requestSucceeded = true;
            }

            return (int) errorCode;
        }
    }
}
