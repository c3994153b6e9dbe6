/*
 * Builds the debug command that reads information about one enumeration item, addressed by
 * context, parameter and item index, and decodes its status-prefixed reply. The three indices
 * become six payload bytes, high byte first for each. The reply decoder checks the length byte,
 * consumes that many bytes plus one, and rejects a non-zero status byte. It then unpacks four
 * 16-bit words into a DebugEnumInformation.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.Debug {
    using System;
    using global::System.Collections.Generic;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.FCP.Protocols.Piccolo.Capabilities;
    using PRINOZO.FCP.Protocols.Piccolo.Commands;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.Debug;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
    using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Debug;
    using JetBrains.Annotations;

    /// <summary>
    /// Implementation of <see cref="IDebugReadEnumInformationCommandFactory"/>.
    /// </summary>
    [Obsolete(message: "Use myPiccoloProtocol.Services.Programming.Device.Debug.GetEnumInfoV1 instead.")]
    public class DebugReadEnumInformationCommandFactory
        : DeviceSubCommandFactory,
          IDebugReadEnumInformationCommandFactory {
        /// <inheritdoc />
        [NotNull]
        public IPiccoloCommand<DebugEnumInformation> CreateCommand(
            int contextIndex,
            int parameterIndex,
            int enumItemIndex) {
            // Each index is capped at 32767 (short.MaxValue) before it is narrowed to 16 bits. A
            // larger value throws InvalidOperationException with the offending index in the
            // message.
            if(contextIndex > short.MaxValue) {
                throw new InvalidOperationException(
                    "LPI Context ID is an invalid value: "
                    + contextIndex);
            }

            var contextIdAsWord = (ushort)contextIndex;

            if(parameterIndex > short.MaxValue) {
                throw new InvalidOperationException(
                    "LPI Parameter ID is an invalid value: "
                    + parameterIndex);
            }

            var parameterIdAsWord = (ushort)parameterIndex;
            if(enumItemIndex > short.MaxValue) {
                throw new InvalidOperationException(
                    $"LPI enumerator ID is an invalid value: {enumItemIndex}");
            }

            var enumIdAsWord = (ushort)enumItemIndex;
            // There are six payload bytes, high byte first for each word. Context 1, parameter 2
            // and item 3 give 00 01 00 02 00 03.
            var commandBytes = new[] {
                contextIdAsWord.HighByte(),
                contextIdAsWord.LowByte(),
                parameterIdAsWord.HighByte(),
                parameterIdAsWord.LowByte(),
                enumIdAsWord.HighByte(),
                enumIdAsWord.LowByte(),
            };

            // The command is sent on the programming service without a programming lock, and
            // DecodeResponse turns the reply into the result.
            return new ExtendedPacketizationPiccoloCommand<DebugEnumInformation>(
                PiccoloServiceType.Programming,
                GetSubCommandBytes(commandBytes),
                isProgrammingLockRequired: false,
                responseDecodingFunc: DecodeResponse);
        }

        private DebugEnumInformation DecodeResponse(
            ArraySegment<byte>     responseFromAid,
            out ArraySegment<byte> remainingBytes) {
            IReadOnlyList<byte> response = responseFromAid;
            var                 length   = response[0];
            // Nine is the smallest length that holds the status byte plus four 16-bit words at
            // offsets 2 to 9.
            if(length < 9) {
                throw new ArgumentOutOfRangeException(
                    nameof(responseFromAid),
                    $"The aid returned an invalid length field in response to a command: {responseFromAid.ToHexString(" ")}");
            }

            // The length byte does not count itself, so a length of 9 consumes 10 bytes. Anything
            // after those bytes is returned in remainingBytes.
            var expectedPayloadLength = length + 1;
            if(response.Count < expectedPayloadLength) {
                throw new ArgumentOutOfRangeException(
                    nameof(responseFromAid),
                    $"The aid returned insufficient data in response to a command: {responseFromAid.ToHexString(" ")}");
            }

            remainingBytes = responseFromAid.Skip(expectedPayloadLength);

            // Byte 1 is a status code, and any non-zero value throws with that code in the
            // message. remainingBytes has already been set by that point.
            var commandStatus = response[1];
            if(commandStatus != 0) {
                throw new InvalidOperationException(
                    $"CMD_ID_DEBUG_GET_PARAMETER_INFO was unsuccessful. Error Code {commandStatus}");
            }

            // The four words are taken in order from offsets 2, 4, 6 and 8 and passed to the
            // DebugEnumInformation constructor.
            return new DebugEnumInformation(
                response.GetUInt16(byteIndex: 2),
                response.GetUInt16(byteIndex: 4),
                response.GetUInt16(byteIndex: 6),
                response.GetUInt16(byteIndex: 8));
        }

        /// <inheritdoc />
        public override byte CommandCode => 9;

        /// <inheritdoc />
        public override int CapabilityBitIndex => 9;

        /// <inheritdoc />
        protected override DeviceCommandType CommandType => DeviceCommandType.Debug;
    }
}
