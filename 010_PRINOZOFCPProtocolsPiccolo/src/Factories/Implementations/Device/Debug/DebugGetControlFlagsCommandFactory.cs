/*
 * Creates the debug command that reads the device's control flags and decodes the reply into a
 * DebugControlFlags value. CreateCommand hands DecodeResponse to the command as its decoder.
 * Unlike the other debug factories in this document, this command requires the programming lock.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.Debug {
    using System;
    using global::System.Collections.Generic;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.FCP.Protocols.Piccolo.Capabilities;
    using PRINOZO.FCP.Protocols.Piccolo.Commands;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
    using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.Debug;
    using JetBrains.Annotations;

    /// <summary>
    /// Implementation of <see cref="IDebugGetControlFlagsCommandFactory"/>.
    /// </summary>
    [Obsolete(message: "Use myPiccoloProtocol.Services.Programming.Device.Debug.GetControlFlagsV1 instead.")]
    public class DebugGetControlFlagsCommandFactory :
        DeviceSubCommandFactory,
        IDebugGetControlFlagsCommandFactory {
        /// <inheritdoc />
        [NotNull]
        public IPiccoloCommand<DebugControlFlags> CreateCommand() =>
            new ExtendedPacketizationPiccoloCommand<DebugControlFlags>(
                PiccoloServiceType.Programming,
                GetSubCommandBytes(),
                isProgrammingLockRequired: true,
                responseDecodingFunc: DecodeResponse);

        /// <summary>
        /// Reads one length-prefixed reply from the start of the segment. The bytes after that
        /// reply are returned through remainingBytes, so further data in the same buffer stays
        /// available to the caller.
        /// </summary>
        private DebugControlFlags DecodeResponse(
            ArraySegment<byte>     responseFromAid,
            out ArraySegment<byte> remainingBytes) {
            // ArraySegment implements IReadOnlyList, so the indices used below count from the
            // segment's own start, not from the underlying array's start.
            IReadOnlyList<byte> response = responseFromAid;
            var                 length   = response[0];
            // Byte 0 counts the bytes that follow it. A count below 2 cannot hold the 16-bit flag
            // word, so the reply is rejected.
            if(length < 2) {
                throw new ArgumentOutOfRangeException(
                    nameof(responseFromAid),
                    "The aid returned an invalid length field in response to a command: "
                    + responseFromAid.ToHexString(" "));
            }

            // One is added for the length byte itself. A length of 2 means 3 bytes are consumed,
            // and a segment shorter than that throws.
            var expectedPayloadLength = length + 1;
            if(response.Count < expectedPayloadLength) {
                throw new ArgumentOutOfRangeException(
                    nameof(responseFromAid),
                    "The aid returned insufficient data in response to a command: "
                    + responseFromAid.ToHexString(" "));
            }

            remainingBytes = responseFromAid.Skip(expectedPayloadLength);

            // The flag word is read from bytes 1 and 2 and cast directly to the enum, so undefined
            // bit patterns pass through unchanged.
            var dataWord = response.GetUInt16(byteIndex: 1);

            return (DebugControlFlags)dataWord;
        }

        /// <inheritdoc />
        public override byte CommandCode => 3;

        /// <inheritdoc />
        public override int CapabilityBitIndex => 3;

        /// <inheritdoc />
        protected override DeviceCommandType CommandType => DeviceCommandType.Debug;
    }
}
