/*
 * Builds, sends and parses the ScriptRestoreParameters v1a request, whose payload is the command
 * id, a context id, a count byte and the raw parameter bitstream. RestoreParametersAsync calls
 * CreateCommand, which validates the arguments, encodes them with ToBytes and wraps them for
 * service ServiceId before the command processor executes them. FromBytes reads count as the
 * bitstream's byte length. The ServiceId, CmdId and byte layout match
 * InternalScriptRestoreParametersV1Command, so the FromBytes of either class accepts payloads
 * built by the other.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Implementation for the ScriptRestoreParameters(v1a) command.
    /// </summary>
    internal class InternalScriptRestoreParametersV1aCommand : IInternalScriptRestoreParametersV1aCommand
    {
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public InternalScriptRestoreParametersV1aCommand(IPiccoloCommandProcessor commandProcessor, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
        }

        /// <inheritdoc />
        public Task RestoreParametersAsync(ushort contextId, byte count, IReadOnlyList<byte> paramBitstream)
        {
            IPiccoloCommand<INullResponse> command = CreateCommand(contextId, count, paramBitstream);

            // The bitstream is logged as space-separated hex. Because CreateCommand runs first, a
            // null bitstream has already thrown by this point.
            _logger?.Debug($"Executing ScriptRestoreParametersV1a(contextId: {contextId}, count: {count}, paramBitstream: {paramBitstream.ToHexString(" ")})");
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        /// <inheritdoc />
        public IPiccoloCommand<INullResponse> CreateCommand(ushort contextId, byte count, IReadOnlyList<byte> paramBitstream)
        {
            contextId.ThrowIfOutOfBounds(nameof(contextId), (ushort)0, (ushort)65535);
            // A count of 0 is rejected. paramBitstream must be non-null, but its length is not
            // checked against count, although FromBytes relies on the two agreeing.
            count.ThrowIfOutOfBounds(nameof(count), (byte)1, (byte)255);
            paramBitstream.ThrowIfNull(nameof(paramBitstream));

            _logger?.Debug($"Creating ScriptRestoreParametersV1a(contextId: {contextId}, count: {count}, paramBitstream: {paramBitstream.ToHexString(" ")})");
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(contextId, count, paramBitstream), _isProgrammingLockRequired);
        }

        /// <summary>
        /// Conversion from command fields to raw bytes.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(ushort contextId, byte count, IReadOnlyList<byte> paramBitstream)
        {
            var bytes = new List<byte> { CmdId };
            bytes.AddRange(contextId.ToBigEndianBytes(2));
            bytes.AddRange(count.ToBigEndianBytes(1));
            // The bitstream bytes are appended unchanged. Example: contextId 0x0010, count 2 and
            // bitstream AA BB give CmdId 00 10 02 AA BB.
            bytes.AddRange(paramBitstream);

            return bytes;
        }

        /// <summary>
        /// Conversion from raw bytes to command fields.
        /// </summary>
        public static (ushort contextId, byte count, IReadOnlyList<byte> paramBitstream) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            ushort contextId = bytes.GetUInt16(1, true);
            byte count = bytes.Array[bytes.Offset + 3];
            // Reads up to count bytes after the 4-byte header. Take stops early on a short
            // segment, and the check below turns that into an exception. Example: a 9-byte segment
            // with count 3 takes positions 4 to 6.
            byte[] paramBitstream = bytes.Skip(4).Take(count).ToArray();
            if (paramBitstream.Length < count)
            {
                throw new ArgumentOutOfRangeException(nameof(paramBitstream), $"Bytes count is less than expected array length count.");
            }

            // In that 9-byte example, 9 > 7, so the last 2 bytes come back as the remainder. With
            // nothing left over, PiccoloProtocolExtensions.EmptyByteArray is used.
            remainingBytes = bytes.Count > 4 + paramBitstream.Length ? bytes.Skip(4 + paramBitstream.Length) : PiccoloProtocolExtensions.EmptyByteArray;

            return (contextId, count, paramBitstream);
        }

        /// <summary>
        /// CreateCommand casts ServiceId to PiccoloServiceType, while CmdId is the first payload
        /// byte and the value FromBytes checks.
        /// </summary>
        public static byte ServiceId { get; } = 0xF0;

        public static byte CmdId { get; } = 0xE6;

    }
}
