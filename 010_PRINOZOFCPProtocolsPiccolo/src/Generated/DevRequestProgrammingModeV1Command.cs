/*
 * Wraps the device programming-mode request, service 2 and command 8, for devices that report
 * capability bit 8. RequestProgrammingModeAsync builds the command through CreateCommand, which
 * refuses when the capability is absent, and hands it to the command processor. ResponseDecoder is
 * attached to the command as its decoder and reads a one-byte return code. ToBytes and FromBytes
 * encode and decode the three-byte request: command ID, request value and a flags byte.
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
    internal class DevRequestProgrammingModeV1Command : IDevRequestProgrammingModeV1Command, IIsSupportedCommand
    {
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;
        private readonly bool _isProgrammingLockRequired;
        /// <summary>
        /// This index is looked up in the capability set given to the constructor. IsSupported is
        /// fixed at construction and never re-evaluated.
        /// </summary>
        public const int CapabilityBitIndex = 8;
        public DevRequestProgrammingModeV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }
        
        public Task<RequestProgrammingModeReturnCodesV2> RequestProgrammingModeAsync(RequestProgrammingModeRequestsV1 request, bool forceReinit, bool forceExit, CancellationToken cancellationToken = default)
        {
            // CreateCommand runs before the log line and the processor call. An unsupported
            // command therefore throws synchronously to the caller instead of inside the returned
            // Task, and nothing is logged as executing.
            var command = CreateCommand(request, forceReinit, forceExit);
            _logger?.Debug($"Executing DevRequestProgrammingModeV1(request: {nameof(RequestProgrammingModeRequestsV1)}.{request}, forceReinit: {forceReinit}, forceExit: {forceExit})");
            return _commandProcessor.ExecuteCommandAsync(command, cancellationToken);
        }

        private RequestProgrammingModeReturnCodesV2 ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            // Binds this instance's logger to the static decoder so it matches the decoder
            // signature the command takes.
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }
        public static RequestProgrammingModeReturnCodesV2 DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = default)
        {
            if (responseFromAid.Count < 1) { throw new ArgumentOutOfRangeException(nameof(responseFromAid), "The aid returned insufficient data in response to DevRequestProgrammingModeV1"); }
            if (responseFromAid.Count < 1) { throw new ArgumentOutOfRangeException(nameof(responseFromAid), "Data contains less than the minimum number of bytes for DevRequestProgrammingModeV1"); }
            // Any value of the first byte is cast straight to the return-code enum.
            var returnCode = (RequestProgrammingModeReturnCodesV2)(responseFromAid.Array[responseFromAid.Offset]);
            logger?.Debug($"Decoded DevRequestProgrammingModeV1Response(returnCode: {nameof(RequestProgrammingModeReturnCodesV2)}.{returnCode})");
            // Anything after the return code is passed back as remaining bytes. A one-byte
            // response yields the shared empty array.
            remainingBytes = responseFromAid.Count > 1 ? responseFromAid.Skip(1) : PiccoloProtocolExtensions.EmptyByteArray;
            return returnCode;
        }
        public IPiccoloCommand<RequestProgrammingModeReturnCodesV2> CreateCommand(RequestProgrammingModeRequestsV1 request, bool forceReinit, bool forceExit)
        {
            if (!IsSupported) { throw new PiccoloProtocolCommandException("Command not supported"); }

            _logger?.Debug($"Creating DevRequestProgrammingModeV1(request: {nameof(RequestProgrammingModeRequestsV1)}.{request}, forceReinit: {forceReinit}, forceExit: {forceExit})");
            // The static ServiceId is cast to the service type enum. The encoded request and
            // ResponseDecoder travel with the command.
            return new ExtendedPacketizationPiccoloCommand<RequestProgrammingModeReturnCodesV2>((PiccoloServiceType)ServiceId, ToBytes(request, forceReinit, forceExit), _isProgrammingLockRequired, ResponseDecoder);
        }
        public static IReadOnlyList<byte> ToBytes(RequestProgrammingModeRequestsV1 request, bool forceReinit, bool forceExit)
        {
            var bytes = new List<byte> 
            { 
                CmdId, // bytes[0] = Cmd ID //
            };
            byte arguments1 = 0;
            // forceReinit sets bit 0 and forceExit sets bit 1. With both true the flags byte is
            // 0x03, so the request encodes as 8, then the request value as one byte, then 0x03.
            if (forceReinit) { arguments1 |= 0x1; }
            if (forceExit) { arguments1 |= 0x2; }
            
            bytes.AddRange(((int)request).ToBigEndianBytes(1)); // bytes[1] = cpuFirmwareId //
            bytes.Add(arguments1); // bytes[2] = arguments1 //
            return bytes;
        }
        public static (RequestProgrammingModeRequestsV1 cpuFirmwareId, bool forceReinit, bool forceExit) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // No length check is made here. The segment must hold all three request bytes, because
            // indices up to Offset + 2 are read.
            if (bytes.Array[bytes.Offset] != CmdId) { throw new PiccoloProtocolCommandException("Unexpected cmdId value"); }
            
            var cpuFirmwareId = bytes.Array[bytes.Offset + 1];
            var forceReinit = (bytes.Array[bytes.Offset + 2] & 1) != 0;
            var forceExit = (bytes.Array[bytes.Offset + 2] & 2) != 0;

            // Bytes past the fixed three-byte request are returned for the next parser. Exactly
            // three bytes yield the empty array.
            remainingBytes = bytes.Count > 3 ? bytes.Skip(3) : PiccoloProtocolExtensions.EmptyByteArray;
            return ((RequestProgrammingModeRequestsV1)cpuFirmwareId, forceReinit, forceExit);
        }

        public bool IsSupported { get; }

        public static byte ServiceId { get; } = 2;
        
        public static byte CmdId { get; } = 8;
    }
}
