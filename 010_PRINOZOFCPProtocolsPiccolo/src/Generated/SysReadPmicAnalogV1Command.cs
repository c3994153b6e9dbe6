/*
 * Sends a request for an averaged analog reading on a chosen channel and decodes the reply into a
 * SysReadPmicAnalogV1Response. ReadPmicAnalogAsync calls CreateCommand, which checks the
 * capability flag fixed at construction and the sample count. CreateCommand then wraps the ToBytes
 * output together with ResponseDecoder, so the processor can turn the returned bytes into the
 * response object. DecodeResponseFromAid is static, so replies can be decoded without an instance;
 * the instance decoder only adds this object's logger. FromBytes reverses ToBytes for the request
 * itself.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Extensions.System;
using System.Collections.Concurrent;
namespace PRINOZO.FCP.Protocols.Piccolo.Generated {
    internal class SysReadPmicAnalogV1Command : ISysReadPmicAnalogV1Command, IIsSupportedCommand {
        public const int CapabilityBitIndex = 70;
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger? _logger;
        public bool IsSupported { get; }
        public SysReadPmicAnalogV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger? logger) {
            _commandProcessor = commandProcessor;
            _logger = logger;
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }
        /// <summary>
        /// Exceptions from CreateCommand, for an unsupported command or a zero sample count,
        /// surface at the call and not through the returned task, since the method is not async.
        /// </summary>
        public Task<ISysReadPmicAnalogV1Response> ReadPmicAnalogAsync(AmuxChannels channel, UInt16 samplesToAverage) {
            IPiccoloCommand<ISysReadPmicAnalogV1Response> command = CreateCommand(channel, samplesToAverage);
            _logger?.Debug($"Executing SysReadPmicAnalogV1(channel: AmuxChannels.{channel}, samplesToAverage: {samplesToAverage})");
            return _commandProcessor.ExecuteCommandAsync(command);
        }
        /// <summary>
        /// Passed to the packet as its decoder, which binds this instance's logger so every decoded
        /// reply is logged.
        /// </summary>
        private ISysReadPmicAnalogV1Response ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes) {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }
        public static ISysReadPmicAnalogV1Response DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger? logger = null) {
            var response = new SysReadPmicAnalogV1Response(responseFromAid, out remainingBytes);
            logger?.Debug($"Decoded {response}");
            return response;
        }
        public IPiccoloCommand<ISysReadPmicAnalogV1Response> CreateCommand(AmuxChannels channel, UInt16 samplesToAverage) {
            if (!IsSupported) throw new PiccoloProtocolCommandException("Command not supported");
            // The upper bound is the full UInt16 range, so in effect this only rejects 0.
            samplesToAverage.ThrowIfOutOfBounds(nameof(samplesToAverage), 1, 65535);
            _logger?.Debug($"Creating SysReadPmicAnalogV1(channel: AmuxChannels.{channel}, samplesToAverage: {samplesToAverage})");
            return new ExtendedPacketizationPiccoloCommand<ISysReadPmicAnalogV1Response>((PiccoloServiceType)ServiceId, ToBytes(channel, samplesToAverage), _isProgrammingLockRequired, ResponseDecoder);
        }
        public static IReadOnlyList<byte> ToBytes(AmuxChannels channel, UInt16 samplesToAverage) {
            var bytes = new List<byte> { CmdId, SubcmdId };
            // Version 3 matches the three payload bytes that follow: one channel byte and two
            // sample-count bytes.
            byte subcmdVersion = 3;
            bytes.Add(subcmdVersion);
            bytes.AddRange(((int)channel).ToBigEndianBytes(1));
            bytes.AddRange(samplesToAverage.ToBigEndianBytes(2));
            return bytes;
        }
        public static (byte subcmdVersion, AmuxChannels channel, UInt16 samplesToAverage) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes) {
            if (bytes.Array[bytes.Offset] != CmdId) throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if (bytes.Array[bytes.Offset + 1] != SubcmdId) throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            // Only the low five bits count as the version, so a byte of 0x23 yields 3.
            var subcmdVersion = (byte)(bytes.Array[bytes.Offset + 2] & 0b00011111);
            var channel = (AmuxChannels)(bytes.Count >= 4 ? bytes.Array[bytes.Offset + 3] : 0);
            // Reads the two-byte count at offset 4 only when all six bytes are present; otherwise
            // the count is 0.
            var samplesToAverage = bytes.Count < 6 ? (UInt16)0 : bytes.GetUInt16(4, true);
            // The request is three header bytes plus version-many payload bytes. Version 3 marks
            // it as six bytes long, and anything after that becomes the remainder.
            remainingBytes = bytes.Count > subcmdVersion + 3 ? bytes.Skip(subcmdVersion + 3) : PiccoloProtocolExtensions.EmptyByteArray;
            return (subcmdVersion, channel, samplesToAverage);
        }
        public static byte ServiceId { get; } = 2;
        public static byte CmdId { get; } = 0x10;
        public static byte SubcmdId { get; } = 0x2a;
    }
}
