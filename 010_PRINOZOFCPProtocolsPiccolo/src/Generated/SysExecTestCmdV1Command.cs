/*
 * Builds, sends and decodes a test-execution request of a Piccolo system service, gated by
 * capability 72. ExecTestCmdAsync calls CreateCommand. CreateCommand checks IsSupported and data,
 * encodes the payload with ToBytes, and wraps it with the instance's ResponseDecoder in an
 * ExtendedPacketizationPiccoloCommand for the command processor. The static ToBytes and FromBytes
 * encode and parse the request frame. DecodeResponseFromAid parses the reply: a length byte
 * followed by that many data bytes.
 */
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
    internal class SysExecTestCmdV1Command : ISysExecTestCmdV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// ServiceId is cast to the PiccoloServiceType of each command. CmdId and SubcmdId are the
        /// first two payload bytes, and FromBytes rejects frames whose first two bytes differ from
        /// them.
        /// </summary>
        public static byte ServiceId { get; } = 0x02;
        public static byte CmdId { get; } = 0x10;
        public static byte SubcmdId { get; } = 0x2C;
        /// <summary>
        /// Looked up in the capability set at construction; if it is absent, IsSupported is false
        /// and CreateCommand throws.
        /// </summary>
        public const int CapabilityBitIndex = 72;

        /// <summary>
        /// Never assigned here, so it stays false and every command built by this class carries
        /// false as its lock flag.
        /// </summary>
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;
        public bool IsSupported { get; }

        public SysExecTestCmdV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        public Task<byte[]> ExecTestCmdAsync(SystemTestIds testCmdId, IReadOnlyList<byte> data)
        {
            // CreateCommand runs before the Debug call, so an unsupported command throws before
            // anything is logged or sent.
            var command = CreateCommand(testCmdId, data);
            _logger?.Debug($"Executing SysExecTestCmdV1(testCmdId: SystemTestIds.{testCmdId}, data: {data.ToHexString(" ")})");
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        private byte[] ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }

        public static byte[] DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            if (responseFromAid.Count < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(responseFromAid), $"The aid returned insufficient data in response to SysExecTestCmdV1");
            }

            if (responseFromAid.Count < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(responseFromAid), "Data contains less than the minimum number of bytes for SysExecTestCmdV1");
            }

            // Example: reply 02 AA BB CC has length 2, returns AA BB and leaves CC in
            // remainingBytes. Reply 03 AA BB throws, because 4 bytes are needed.
            var LengthA = responseFromAid.Array[responseFromAid.Offset];
            if (responseFromAid.Count < LengthA + 1)
            {
                throw new ArgumentOutOfRangeException(nameof(responseFromAid), $"The aid returned insufficient data for SysExecTestCmdV1");
            }
            var DataB = (responseFromAid.Count < 1 + LengthA) ? Array.Empty<byte>() : responseFromAid.Skip(1).Take((byte)LengthA).ToArray();

            logger?.Debug($"Decoded SysExecTestCmdV1Response(data: {DataB.ToHexString(" ")})");

            remainingBytes = responseFromAid.Count > Math.Max(1, LengthA + 1) ? responseFromAid.Skip(Math.Max(1, LengthA + 1)) : PiccoloProtocolExtensions.EmptyByteArray;
            return DataB;
        }

        public IPiccoloCommand<byte[]> CreateCommand(SystemTestIds testCmdId, IReadOnlyList<byte> data)
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            data.ThrowIfNull(nameof(data));

            if (_logger != null)
            {
                _logger?.Debug($"Creating SysExecTestCmdV1(testCmdId: SystemTestIds.{testCmdId}, data: {data.ToHexString(" ")})");
            }

            return new ExtendedPacketizationPiccoloCommand<byte[]>((PiccoloServiceType)ServiceId, ToBytes(testCmdId, data), _isProgrammingLockRequired, ResponseDecoder);
        }

        public static IReadOnlyList<byte> ToBytes(SystemTestIds testCmdId, IReadOnlyList<byte> data)
        {
            // Frame layout is CmdId, SubcmdId, the test id as one big-endian byte, the data
            // length, then the data. Example: test id 5 with data AA BB gives CmdId SubcmdId 05 02
            // AA BB.
            var bytes = new List<byte> { CmdId, SubcmdId };
            bytes.AddRange(((int)testCmdId).ToBigEndianBytes(1));
            // The count is truncated to a byte, so a 300-byte list writes 44 as its length while
            // all 300 bytes follow.
            var LengthA = (byte)data.Count;
            bytes.Add(LengthA);
            bytes.AddRange(data);
            return bytes;
        }

        /// <summary>
        /// Reads offsets 0 to 3 straight from the array, so the segment must hold at least four
        /// bytes. The test id byte is cast to SystemTestIds as it is.
        /// </summary>
        public static (SystemTestIds TestCmdId, byte LengthB, IReadOnlyList<byte> DataA) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }
            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }
            var TestCmdIdB = bytes.Array[bytes.Offset + 2];
            var LengthA = bytes.Array[bytes.Offset + 3];
            // Take stops at the end of the segment, so data shorter than the length byte yields
            // fewer bytes instead of an exception.
            var DataB = bytes.Count < 4 ? Array.Empty<byte>() : bytes.Skip(4).Take(LengthA).ToArray();
            remainingBytes = bytes.Count > LengthA + 4 ? bytes.Skip(LengthA + 4) : PiccoloProtocolExtensions.EmptyByteArray;
            return ((SystemTestIds)TestCmdIdB, LengthA, DataB);
        }
    }
}
