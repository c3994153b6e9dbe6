using System;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands.System
{
    /// <summary>
    ///     A command for restarting the programmer module in the bluegiga device
    /// </summary>
    [Obsolete("Bluegiga says don't issue this command because it's scheduled for firmware removal")]
    public class ResetProgrammerCommand : CommandWithImmediateResponse
    {
        /// <summary>
        ///     CTor
        /// </summary>
        public ResetProgrammerCommand() :
            base(CommandClassId.System, 0, false,
                new ByteRequestPayload(
                    new byte[]
                    {
                        0x00
                    }
                ))
        {
        }

        /// <inheritdoc />
        public override int ParseImmediateResponseReturnValues(in BluegigaMessage response,
            out bool requestSucceeded, out ReadOnlyMemory<byte> resultPayloadIfAny)
        {
            // The device sends no reply when the reset works, so there is no status to interpret
            // and the result is always success.
            requestSucceeded = true;
            resultPayloadIfAny = default;

            //the message status code doesn't indicate command success or failure so don't treat it specially, the device doesn't return a response if everything worked
            return 0;
        }
    }
}
