/*
 * Builds, sends and decodes the get-discovery-info request. GetDiscoveryInfoAsync gets the command
 * from CreateCommand, which throws unless capability bit 13 was present at construction, and runs
 * it through the command processor. ResponseDecoder turns the reply into an
 * LpiGetDiscoveryInfoV1Response, whose constructor does the parsing and sets the remainder. The
 * request is just the command id byte, which FromBytes checks and skips.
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
    internal class LpiGetDiscoveryInfoV1Command : ILpiGetDiscoveryInfoV1Command, IIsSupportedCommand
    {
        public const int CapabilityBitIndex = 13;

        public static byte ServiceId { get; } = 0x02;
        public static byte CmdId { get; } = 0x4d;

        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// Fixed once at construction from the capability set; later changes to that set have no
        /// effect.
        /// </summary>
        public bool IsSupported { get; }

        public LpiGetDiscoveryInfoV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        public Task<ILpiGetDiscoveryInfoV1Response> GetDiscoveryInfoAsync()
        {
            var command = CreateCommand();
            _logger?.Debug($"Executing LpiGetDiscoveryInfoV1()");
            return _commandProcessor.ExecuteCommandAsync(command, CancellationToken.None);
        }

        private ILpiGetDiscoveryInfoV1Response ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
            => DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        public static ILpiGetDiscoveryInfoV1Response DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            // The length check, the field split and the remainder are all handled by the response
            // constructor; the debug line prints its ToString.
            var discoveryInfoResponse = new LpiGetDiscoveryInfoV1Response(rawBytes: responseFromAid, remainingBytes: out remainingBytes);
            logger?.Debug($"Decoded {discoveryInfoResponse}");
            return discoveryInfoResponse;
        }

        public IPiccoloCommand<ILpiGetDiscoveryInfoV1Response> CreateCommand()
        {
            if (!(IsSupported))
                throw new PiccoloProtocolCommandException("Command not supported");

            _logger?.Debug($"Creating LpiGetDiscoveryInfoV1()");
            // Sent on service 0x02 with extended packetization, with ResponseDecoder bound so this
            // instance's logger is used.
            return new ExtendedPacketizationPiccoloCommand<ILpiGetDiscoveryInfoV1Response>((PiccoloServiceType) ServiceId, ToBytes(), _isProgrammingLockRequired, ResponseDecoder);
        }

        public static IReadOnlyList<byte> ToBytes()
        {
            // The request is this single byte.
            var bytes = new List<byte> { 0x4d };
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
