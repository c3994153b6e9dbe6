/*
 * Builds the internal system up-time request and decodes its 4-byte reply into a uint. The
 * constructor records whether capability bit 27 is in the supplied set. GetUpTimeAsync calls
 * CreateCommand, which refuses the request when the bit is absent, and hands the command to the
 * command processor, which later applies ResponseDecoder to the reply. The static ToBytes,
 * FromBytes and DecodeResponseFromAid need no instance, so requests and replies can be encoded or
 * parsed on their own.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    [SuppressMessage("ReSharper", "ArrangeObjectCreationWhenTypeEvident")]
    internal class InternalSysGetUpTimeV1Command : IInternalSysGetUpTimeV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// Bit looked up in the capability set; it is also reused as the subcommand byte, so the
        /// request payload is 0x10 followed by 27 (0x1B).
        /// </summary>
        public const int CapabilityBitIndex = 27;

        public bool IsSupported { get; }

        /// <summary>
        /// Never assigned, so it stays false and the command is created without the
        /// programming-lock flag.
        /// </summary>
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public InternalSysGetUpTimeV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities,
            ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;

            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// CreateCommand runs before any Task exists, so an unsupported command throws straight to
        /// the caller rather than through a faulted Task.
        /// </summary>
        public Task<uint> GetUpTimeAsync()
        {
            var command = this.CreateCommand();
            _logger?.Debug("Executing SysGetUpTimeV1()");
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        /// <summary>
        /// Instance adapter handed to the command so that decoding logs through this command's
        /// logger.
        /// </summary>
        private uint ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes) =>
            DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);

        /// <summary>
        /// Reads the first four bytes as the up time through GetUInt32 and returns everything after
        /// them as remainingBytes, or the shared empty array when exactly four bytes arrived; a
        /// reply shorter than four bytes throws ArgumentOutOfRangeException.
        /// </summary>
        public static uint DecodeResponseFromAid(ArraySegment<byte> responseFromAid,
            out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            if (responseFromAid.Count < 4)
                throw new ArgumentOutOfRangeException(nameof(responseFromAid),
                    "The aid returned insufficient data in response to SysGetUpTimeV1");
            if (responseFromAid.Count < 4)
                throw new ArgumentOutOfRangeException(nameof(responseFromAid),
                    "Data contains less than the minimum number of bytes for SysGetUpTimeV1");
            var time = responseFromAid.GetUInt32(0);
            logger?.Debug($"Decoded SysGetUpTimeV1Response(time: {time})");
            remainingBytes = responseFromAid.Count > 4
                ? responseFromAid.Skip(4)
                : PiccoloProtocolExtensions.EmptyByteArray;
            return time;
        }

        public IPiccoloCommand<uint> CreateCommand()
        {
            // IsSupported is fixed at construction, so this check gives the same answer on every
            // call.
            if (!IsSupported)
                throw new PiccoloProtocolCommandException("Command not supported");
            _logger?.Debug("Creating SysGetUpTimeV1()");
            // Combines service 0x02, the two-byte payload and the lock flag with ResponseDecoder,
            // which the processor uses to turn the reply into the uint result.
            return new ExtendedPacketizationPiccoloCommand<uint>((PiccoloServiceType)ServiceId, ToBytes(),
                _isProgrammingLockRequired, ResponseDecoder);
        }

        public static IReadOnlyList<byte> ToBytes()
        {
            return new List<byte>
            {
                CmdId,
                SubcmdId
            };
        }

        /// <summary>
        /// Parses a request rather than a reply: it checks the command and subcommand bytes at the
        /// start of the segment and returns whatever follows those two bytes.
        /// </summary>
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId)
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            remainingBytes =
                bytes.Count > 2 ? bytes.Skip(2) : PiccoloProtocolExtensions.EmptyByteArray;
        }

        public static byte ServiceId { get; } = 0x02;

        public static byte CmdId { get; } = 0x10;

        public static byte SubcmdId { get; } = CapabilityBitIndex;
    }
}
