/*
 * Requests stored test-mode samples with command 21 and subcommand 6 on service 2. The request
 * carries two count bytes, one for accelerometer samples and one for gyroscope samples.
 * ReadTestModeDataAsync goes through CreateCommand, which checks capability bit 6 and that the two
 * counts together do not exceed 82. It then passes the packet and ResponseDecoder to the command
 * processor. Unlike the other commands in this group, this one marks the programming lock as
 * required. The decoder builds an ImuReadTestModeDataV1Response, which splits the reply into
 * six-byte frames.
 */
using System.Diagnostics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class ImuReadTestModeDataV1Command : IImuReadTestModeDataV1Command, IIsSupportedCommand
    {
        private readonly ICategorizedLogger? _logger;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        public bool IsSupported { get; }
        /// <summary>
        /// True here, so every packet built by this class asks for the programming lock.
        /// </summary>
        private readonly bool _isProgrammingLockRequired = true;

        public static byte ServiceId { get; } = 2;
        public static byte CmdId { get; } = 21;
        public static byte SubcmdId { get; } = 6;

        public const int CapabilityBitIndex = 6;

        public ImuReadTestModeDataV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger? logger)
        {
            _commandProcessor = commandProcessor;
            this._logger = logger;
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// Any exception from CreateCommand, such as an unsupported command or counts that are too
        /// large, is thrown directly, because this method is not async.
        /// </summary>
        public Task<IImuReadTestModeDataV1Response> ReadTestModeDataAsync(byte accelerometerCount, byte gyroscopeCount)
        {
            var command = CreateCommand(accelerometerCount, gyroscopeCount);
            _logger?.Debug($"Executing ImuReadTestModeDataV1(accelerometerCount: {accelerometerCount}, gyroscopeCount: {gyroscopeCount})");
            return _commandProcessor.ExecuteCommandAsync<IImuReadTestModeDataV1Response>(command);
        }

        private IImuReadTestModeDataV1Response ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes) {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }
        public static IImuReadTestModeDataV1Response DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger? logger = null)
        {
            remainingBytes = PiccoloProtocolExtensions.EmptyByteArray;
            var result = new ImuReadTestModeDataV1Response(responseFromAid, out remainingBytes);
            if(logger is not null)
                logger.Debug($"Decoded {result}");
            return result as IImuReadTestModeDataV1Response;
        }
        public IPiccoloCommand<IImuReadTestModeDataV1Response> CreateCommand(byte accelerometerCount, byte gyroscopeCount) {
            if (!IsSupported)
                throw new PiccoloProtocolCommandException("Command not supported");
            accelerometerCount.ThrowIfOutOfBounds(nameof(accelerometerCount), 0, 0xFF);
            gyroscopeCount.ThrowIfOutOfBounds(nameof(gyroscopeCount), 0, 0xFF);
            // The limit applies to the sum of the two counts: 40 and 42 pass, while 41 and 42 (83)
            // throw. The sum is computed as int, so two byte values cannot wrap around.
            if (accelerometerCount + gyroscopeCount > 82)
                throw new ArgumentOutOfRangeException(nameof(accelerometerCount), $"The command contains too much data to fit in a single Piccolo packet.");
            _logger?.Debug($"Creating ImuReadTestModeDataV1(accelerometerCount: {accelerometerCount}, gyroscopeCount: {gyroscopeCount})");
            return new ExtendedPacketizationPiccoloCommand<IImuReadTestModeDataV1Response>((PiccoloServiceType)ServiceId, ToBytes(accelerometerCount, gyroscopeCount), _isProgrammingLockRequired, ResponseDecoder);
        }
        
        /// <summary>
        /// Produces four bytes; counts 10 and 5 give the payload [21, 6, 10, 5].
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(byte accelerometerCount, byte gyroscopeCount)
        {
            var result = new List<byte>();
            result.Add(CmdId);
            result.Add(SubcmdId);
            result.AddRange(accelerometerCount.ToBigEndianBytes(1));
            result.AddRange(gyroscopeCount.ToBigEndianBytes(1));
            return result;
        }
        /// <summary>
        /// Reads four bytes without checking Count, so the input must hold at least four. Anything
        /// past them is handed back; otherwise the empty segment is returned.
        /// </summary>
        public static ValueTuple<byte, byte> FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset+0] != CmdId)
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if (bytes.Array[bytes.Offset+1] != SubcmdId)
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            byte accelerometerCount = bytes.Array[bytes.Offset+2];
            byte gyroscopeCount = bytes.Array[bytes.Offset+3];
            remainingBytes = bytes.Count>4?bytes.Skip(4):PiccoloProtocolExtensions.EmptyByteArray;
            return (accelerometerCount, gyroscopeCount);
        }
    }
}
