#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    ///  RF command: RfInjectMessageV1 (Inject Message) - service ID 2
    /// </summary>
    internal class RfInjectMessageV1Command : IRfInjectMessageV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// Shares service 0x02 and command 0x13 with the other RF commands; subcommand 0x05 selects
        /// inject.
        /// </summary>
        public static byte ServiceId { get; } = 0x02;
        public static byte CmdId { get; } = 0x13;
        public static byte SubcmdId { get; } = 0x05;

        /// <summary>
        /// Capability bit index for the RfInjectMessageV1 command
        /// </summary>
        public const int CapabilityBitIndex = 5;

        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger? _logger;
        /// <summary>
        /// Unlike the status and no-op commands, this one always asks for the programming lock.
        /// </summary>
        private readonly bool _isProgrammingLockRequired = true;

        /// <summary>
        /// Implementing class for <see cref="IRfInjectMessageV1Command" /> and <see cref="IIsSupportedCommand" />
        /// </summary>
        /// <remarks>The class is not intended to be instantiated directly.  Instead
        /// it is expected that <see cref="PiccoloRfCommands" /> will handle the creation.  This class is generated and must not be
        /// modified </remarks>
        /// <param name="commandProcessor">The Piccolo Command Processor instance</param>
        /// <param name="capabilities">The set of supported capabilities for the connected device</param>
        /// <param name="logger">Logger</param>
        public RfInjectMessageV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger? logger) {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // Support is checked once, against capability bit 5.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// Gets a value indicating if the command is supported by the connected device.  Use this to determine if a method
        /// call is valid for a given device.
        /// </summary>
        public bool IsSupported { get; }

        /// <summary>
        /// Invoke the RfInjectMessageV1 extended Piccolo command, i.e. "Inject Message"
        /// </summary>
        /// <remarks>Test Command== true</remarks>
        /// <param name="toRf">True = Inject on the RF TX channel.  False = Inject as a received message</param>
        /// <exception cref="PiccoloFcpTimeoutException">Command timeout elapsed without a valid response</exception>
        /// <exception cref="PiccoloProtocolCommandException">Exception in command execution (command error code)</exception>
        public Task InjectMessageAsync(bool toRf, byte code, IReadOnlyList<byte> payload) {
            // Logs after CreateCommand so unsupported or null-payload calls throw before any
            // logging.
            var command = CreateCommand(toRf, code, payload);
            _logger?.Debug($"Executing RfInjectMessageV1(toRf: {toRf}, code: {code}, payload: {payload.ToHexString(" ")})");
            // No response data is decoded; the task only reports completion or failure.
            return _commandProcessor.ExecuteCommandAsync<INullResponse>(command);
        }

        /// <summary>
        /// Method for directly creating a IPiccoloCommand for the RfInjectMessageV1 Command, "Inject Message"
        /// This will embed the command and subcommand appropriately in an ExtendedPacketizationPiccoloCommand, which
        /// can be invoked using IPiccoloCommandProcessor.ExecuteCommand() / IPiccoloCommandProcessor.ExecuteCommandAsync().
        /// </summary>
        /// <remarks>You probably want to call <see cref="InjectMessageAsync(bool, byte, IReadOnlyList{byte})" />, this method is useful for handling queuing of
        /// multiple commands, and manipulating retries</remarks>
        /// <returns>a new IPiccoloCommand instance ready for processing</returns>
        public IPiccoloCommand<INullResponse> CreateCommand(bool toRf, byte code, IReadOnlyList<byte> payload) {
            // Runs before the argument checks, so an unsupported device throws even when the
            // arguments are valid.
            if (!IsSupported) {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            // Verify all numeric ranges
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(code, nameof(code), 0x00, 0xFF);
            // A null payload throws here, before ToBytes would otherwise fail on payload.Count.
            payload.ThrowIfNull(nameof(payload));
            _logger?.Debug($"Creating RfInjectMessageV1(toRf: {toRf}, code: {code}, payload: {payload.ToHexString(" ")})");
            // The lock flag is passed so the processor can enforce the programming lock for this
            // test command.
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId,
                                                                           ToBytes(toRf, code, payload),
                                                                           _isProgrammingLockRequired);
        }

        /// <summary>
        /// Converts data passed in by RfInjectMessageV1 into a byte array appropriate for command processing by the extended
        /// command processor
        /// </summary>
        /// <param name="toRf">True = Inject on the RF TX channel.  False = Inject as a received message</param>
        /// <returns>a byte array to be used by the extended command processor</returns>
        public static IReadOnlyList<byte> ToBytes(bool toRf, byte code, IReadOnlyList<byte> payload) {
            // Prime each of the blocks that may be added as payload with a size reserving space for them

            // First the parameters block(s)
            var bytes = new List<byte> { CmdId, SubcmdId };

            // Only bit 0 is used, set for the TX channel; every other bit stays zero.
            var fixedWidthField = (byte)0;
            if (toRf) {
                fixedWidthField |= 0x01;
            }

            bytes.Add(fixedWidthField);
            // The code takes exactly one byte.
            bytes.AddRange(code.ToBigEndianBytes(1));

            // Now Add the lengths associated
            var payloadLength = (ushort)(payload.Count + 3);
            // The length counts the payload plus 3 and goes out as two big-endian bytes, for
            // example a 4-byte payload gives 00 07.
            bytes.AddRange(payloadLength.ToBigEndianBytes(2));
            // Layout is 13 05 flags code lenHi lenLo, then the payload.
            bytes.AddRange(payload);
            return bytes;
        }

        /// <summary>
        /// Attempts to convert byte data into parameters as passed into RfInjectMessageV1
        /// </summary>
        /// <param name="bytes">Bytes to convert (must be at least 2 bytes)</param>
        /// <returns>Tuple containing all arguments as passed into RfInjectMessageV1</returns>
        /// <remarks>This is primarily useful for command testing</remarks>
        public static (bool ToRf, byte Code, ushort PayloadLength, IReadOnlyList<byte> Payload) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes) {
            // Verify the cmd and subCmd match, as we are done here if they do not (we don't use any arguments from the command)
            if (bytes.Array![bytes.Offset] != CmdId) {
                // Offsets 0 to 5 are read without checking Count, so the input needs the full
                // six-byte header.
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            if (bytes.Array[bytes.Offset + 1] != SubcmdId) {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }

            // First process the fixed width field as it is guaranteed to come in order
            // FixedWidthField
            var toRf = ((bytes.Array[bytes.Offset + 2] & 0x01) != 0);

            // Reads the one-byte code stored after the flag byte at offset 2.
            var code = bytes.Array[bytes.Offset + 3];

            // Import a uint16, in BigEndian format
            var payloadLength = bytes.GetUInt16(4, true);

            // Skip header + number of pre-parsed bytes + uint16 (length) fields
            var payload = bytes.Count < 6 ? Array.Empty<byte>() : bytes.Skip<byte>(6).Take<byte>(payloadLength - 3).ToArray();

            // Trailing data starts after the six header bytes plus the payload, i.e. at payloadLength + 3,
            // since payloadLength itself includes 3 beyond the payload.
            remainingBytes = bytes.Count <= payloadLength + 3 ? PiccoloProtocolExtensions.EmptyByteArray : bytes.Skip<byte>(payloadLength + 3);
            // PayloadLength is returned raw, still including the extra 3.
            return (toRf, code, payloadLength, payload);
        }
    }
}
