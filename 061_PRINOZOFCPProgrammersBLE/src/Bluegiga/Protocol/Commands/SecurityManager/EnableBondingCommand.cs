using System;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands.SecurityManager
{
    /// <summary>
    ///     This command is used to enable bonding for this device.
    /// </summary>
    internal class EnableBondingCommand : CommandWithImmediateResponse
    {
        /// <summary>
        ///     Ctor
        /// </summary>
        /// <param name="enableBonding"></param>
        public EnableBondingCommand(bool enableBonding = true) : base(CommandClassId.SecurityManager, 0x01, true,
            new ByteRequestPayload(
                new byte[]
                {
                    (byte) (enableBonding ? 0x01 : 0x00) //arg specifies whether to enable pairing or turn off pairing
                }))
        {
        }

        /// <inheritdoc />
        public override int ParseImmediateResponseReturnValues(in BluegigaMessage response,
            out bool requestSucceeded,
            out ReadOnlyMemory<byte> resultPayloadIfAny)
        {
            // The reply is not inspected, so this command never reports failure.
            requestSucceeded = true;
            resultPayloadIfAny = default;
            return 0;
        }
    }
}
