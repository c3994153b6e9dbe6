/*
 * Builds, sends and decodes the get-cookie request, which takes no arguments and is answered with
 * a 32-bit value. GetCookieAsync gets the command from CreateCommand, which throws unless
 * capability bit 15 was present at construction. It then runs the command through the command
 * processor, whose reply passes through ResponseDecoder. The request is the single command id
 * byte, which FromBytes checks and skips.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class LpiGetCookieV1Command : ILpiGetCookieV1Command, IIsSupportedCommand
    {
        public const int CapabilityBitIndex = 15;

        public static byte ServiceId { get; } = 0x02;
        public static byte CmdId { get; } = 0x4f;

        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// Fixed once at construction from the capability set; later changes to that set have no
        /// effect.
        /// </summary>
        public bool IsSupported { get; }

        public LpiGetCookieV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        public Task<uint> GetCookieAsync()
        {
            var command = CreateCommand();
            _logger?.Debug($"Executing LpiGetCookieV1()");
            return _commandProcessor.ExecuteCommandAsync(command, CancellationToken.None);
        }

        private uint ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
            => DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        public static uint DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            // A reply under four bytes cannot hold the cookie and raises
            // ArgumentOutOfRangeException.
            if (responseFromAid.Count < 4)
                throw new ArgumentOutOfRangeException(paramName: nameof(responseFromAid), message: "The aid returned insufficient data in response to LpiGetCookieV1");

            if (responseFromAid.Count < 4)
                throw new ArgumentOutOfRangeException(paramName: nameof(responseFromAid), message: "Data contains less than the minimum number of bytes for LpiGetCookieV1");

            // The cookie is read from the first four reply bytes.
            var cookie = responseFromAid.GetUInt32(0, true);
            logger?.Debug($"Decoded LpiGetCookieV1Response(cookie: {cookie})");
            // Bytes past the fourth are returned as the remainder: a 6-byte reply gives a cookie
            // from bytes 0 to 3 and a 2-byte remainder.
            remainingBytes = responseFromAid.Count > 4 ? responseFromAid.Skip(4) : PiccoloProtocolExtensions.EmptyByteArray;
            return cookie;
        }

        public IPiccoloCommand<uint> CreateCommand()
        {
            if (!(IsSupported))
                throw new PiccoloProtocolCommandException("Command not supported");

            _logger?.Debug($"Creating LpiGetCookieV1()");
            // Sent on service 0x02 with extended packetization, with ResponseDecoder bound so this
            // instance's logger records the decoded cookie.
            return new ExtendedPacketizationPiccoloCommand<uint>((PiccoloServiceType) ServiceId, ToBytes(), _isProgrammingLockRequired, ResponseDecoder);
        }

        public static IReadOnlyList<byte> ToBytes()
        {
            // The request is this single byte.
            var bytes = new List<byte> { 0x4f };
            return bytes;
        }

        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId)
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
        
            // With only the id byte present, the remainder is empty.
            remainingBytes = bytes.Count > 1 ? bytes.Skip(1) : PiccoloProtocolExtensions.EmptyByteArray;   
        }
    }
}
