/*
 * Builds and sends a two-byte request, command 21 and subcommand 2 on service 2, whose reply
 * carries readiness flags. GetStatusAsync gets the packet from CreateCommand, which refuses if
 * capability bit 2 was missing from the set given at construction. It then passes the packet to
 * the command processor together with ResponseDecoder, which turns the reply into an
 * ImuGetStatusV1Response. The static ToBytes and FromBytes write and check the request payload,
 * and DecodeResponseFromAid lets a reply be decoded without an instance.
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
    internal class ImuGetStatusV1Command : IImuGetStatusV1Command, IIsSupportedCommand
    {
        private readonly ICategorizedLogger? _logger;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        /// <summary>
        /// Fixed once at construction; the capability set is not consulted again.
        /// </summary>
        public bool IsSupported { get; }
        /// <summary>
        /// Passed into every packet this class creates; it is false here, while the test-mode read
        /// command sets it to true.
        /// </summary>
        private readonly bool _isProgrammingLockRequired = false;

        public static byte ServiceId { get; } = 2;
        public static byte CmdId { get; } = 21;
        public static byte SubcmdId { get; } = 2;

        public const int CapabilityBitIndex = 2;

        public ImuGetStatusV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger? logger)
        {
            _commandProcessor = commandProcessor;
            this._logger = logger;
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        public Task<IImuGetStatusV1Response> GetStatusAsync()
        {
            var command = CreateCommand();
            _logger?.Debug("Executing ImuGetStatusV1()");
            return _commandProcessor.ExecuteCommandAsync<IImuGetStatusV1Response>(command);
        }

        /// <summary>
        /// Bound to this instance so that decoding inside the processor logs through this command's
        /// logger.
        /// </summary>
        private IImuGetStatusV1Response ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes) {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }
        public static IImuGetStatusV1Response DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger? logger = null)
        {
            var result = new ImuGetStatusV1Response(responseFromAid, out remainingBytes);
            if(logger is not null)
                logger.Debug($"Decoded {result}");
            return result as IImuGetStatusV1Response;
        }
        /// <summary>
        /// The support check comes before logging or packet building. Because GetStatusAsync is not
        /// an async method, the exception reaches its caller directly rather than inside a faulted
        /// task.
        /// </summary>
        public IPiccoloCommand<IImuGetStatusV1Response> CreateCommand() {
            if (!IsSupported)
                throw new PiccoloProtocolCommandException("Command not supported");
            _logger?.Debug("Creating ImuGetStatusV1()");
            return new ExtendedPacketizationPiccoloCommand<IImuGetStatusV1Response>((PiccoloServiceType)ServiceId, ToBytes(), _isProgrammingLockRequired, ResponseDecoder);
        }
        
        /// <summary>
        /// The payload is just the two identifier bytes, [21, 2]; the service id travels separately
        /// as the packet's service type.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes()
        {
            var result = new List<byte>();
            result.Add(CmdId);
            result.Add(SubcmdId);
            return result;
        }
        /// <summary>
        /// Reads the first two bytes without checking Count, so the caller must supply at least
        /// two. Bytes after them are handed back; if there are none, the empty segment is returned.
        /// </summary>
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset+0] != CmdId)
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if (bytes.Array[bytes.Offset+1] != SubcmdId)
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            remainingBytes = bytes.Count>2?bytes.Skip(2):PiccoloProtocolExtensions.EmptyByteArray;
        }
    }
}
