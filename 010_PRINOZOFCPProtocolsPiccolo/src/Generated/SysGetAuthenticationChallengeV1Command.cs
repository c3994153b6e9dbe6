/*
 * Requests an authentication challenge from the device through a Piccolo system service command,
 * gated by capability 29, whose payload is only its two identifier bytes.
 * GetAuthenticationChallengeAsync builds the command with CreateCommand and passes it to the
 * command processor. The command carries the lock flag set to true and ResponseDecoder, which
 * forwards to the static DecodeResponseFromAid with this instance's logger. The reply must start
 * with a length byte of at least 16 and hold at least 17 bytes.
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
    internal class SysGetAuthenticationChallengeV1Command : ISysGetAuthenticationChallengeV1Command, IIsSupportedCommand
    {
        public static byte ServiceId { get; } = 0x02;
        public static byte CmdId { get; } = 0x10;
        public static byte SubcmdId { get; } = 0x1D;
        public const int CapabilityBitIndex = 29;

        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;
        public bool IsSupported { get; }

        /// <summary>
        /// True here, while the other command classes in this set leave the flag false; it is
        /// passed unchanged to ExtendedPacketizationPiccoloCommand.
        /// </summary>
        private readonly bool _isProgrammingLockRequired = true;
        public SysGetAuthenticationChallengeV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        public Task<byte[]> GetAuthenticationChallengeAsync()
        {
            var command = CreateCommand();
            _logger?.Debug($"Executing SysGetAuthenticationChallengeV1()");
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        private byte[] ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }

        public static byte[] DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            if (responseFromAid.Count < 17)
            {
                throw new ArgumentOutOfRangeException(nameof(responseFromAid), $"The aid returned insufficient data in response to SysGetAuthenticationChallengeV1");
            }

            if (responseFromAid.Count < 17)
            {
                throw new ArgumentOutOfRangeException(nameof(responseFromAid), "Data contains less than the minimum number of bytes for SysGetAuthenticationChallengeV1");
            }

            var LengthA = responseFromAid.Array[responseFromAid.Offset];
            // The length byte must be at least 0x10 and fully backed by data. For example, 17
            // bytes starting with 0x0F throw even though the minimum count is met.
            if (LengthA < 0x10 || responseFromAid.Count < LengthA + 1)
            {
                throw new ArgumentOutOfRangeException(nameof(responseFromAid), $"The aid returned insufficient data for SysGetAuthenticationChallengeV1");
            }
            // The challenge is cut with TakeRange(1, 17) at a fixed position after the length
            // byte; its size does not follow the length byte.
            var ChallengeA = (responseFromAid.Count < 17) ? Array.Empty<byte>() : responseFromAid.TakeRange(1, 17).ToArray();

            logger?.Debug($"Decoded SysGetAuthenticationChallengeV1Response(challenge: {ChallengeA.ToHexString(" ")})");

            // Example: length 0x10 in a 20-byte reply skips 17 bytes and leaves 3 in
            // remainingBytes. A 17-byte reply leaves the shared empty array.
            remainingBytes = responseFromAid.Count > Math.Max(17, LengthA + 1) ? responseFromAid.Skip(Math.Max(17, LengthA + 1)) : PiccoloProtocolExtensions.EmptyByteArray;
            return ChallengeA;
        }

        public IPiccoloCommand<byte[]> CreateCommand()
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            if (_logger != null)
            {
                _logger?.Debug($"Creating SysGetAuthenticationChallengeV1()");
            }

            return new ExtendedPacketizationPiccoloCommand<byte[]>((PiccoloServiceType)ServiceId, ToBytes(), _isProgrammingLockRequired, ResponseDecoder);
        }

        public static IReadOnlyList<byte> ToBytes()
        {
            // No parameters are sent; the request is the two identifier bytes alone.
            return new List<byte> { CmdId, SubcmdId };
        }

        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }
            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }
            // Everything after the two identifier bytes becomes remainingBytes, or the shared
            // empty array when nothing follows.
            remainingBytes = bytes.Count > 2 ? bytes.Skip(2) : PiccoloProtocolExtensions.EmptyByteArray;
        }
    }
}
