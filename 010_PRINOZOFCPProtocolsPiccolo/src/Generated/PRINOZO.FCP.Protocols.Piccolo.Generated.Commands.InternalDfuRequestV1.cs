using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Threading;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    ///  Implementation of Internal DFU Request V1 command.
    /// </summary>
    internal class InternalDfuRequestV1Command : IInternalDfuRequestV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// Gets the service id for this command,
        /// </summary>
        public static byte ServiceId { get; } = 2;
        /// <summary>
        /// Gets the command id for this command,
        /// </summary>
        public static byte CmdId { get; } = 26;
        /// <summary>
        /// Gets the sub-command id for this command,
        /// </summary>
        public static byte SubcmdId { get; } = 6;
        /// <summary>
        /// gets the capability bit index for this command,
        /// </summary>
        public const int CapabilityBitIndex = 6;
        /// <summary>
        /// Gets a boolean indicating whether this command is supported by the device.
        /// </summary>
        public bool IsSupported { get; }
        /// <summary>
        /// Never assigned, so stays false and commands built here are sent without the programming
        /// lock.
        /// </summary>
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger? _logger;

        public InternalDfuRequestV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger? logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // Support is tested by looking up the sub-command id in the capability set, which here
            // equals CapabilityBitIndex (both 6).
            IsSupported = capabilities.Contains(SubcmdId);
        }

        /// <summary>
        /// Executes the command.
        /// </summary>
        public Task<DfuErrors> RequestAsync(DfuRequestsV1 request, IReadOnlyList<byte> requestArgs)
        {
            var command = CreateCommand(request, requestArgs);
            // Logging happens after CreateCommand, so an unsupported command or null args throws
            // before anything is logged or sent.
            _logger?.Debug($"Executing DfuRequestV1(request: DfuRequestsV1.{request}, requestArgs: {requestArgs.ToHexString()})");
            return _commandProcessor.ExecuteCommandAsync(command, CancellationToken.None);
        }

        /// <summary>
        /// Decodes a response from an aid device into a response object.
        /// </summary>
        private DfuErrors ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }

        /// <summary>
        /// Decodes a response from an aid device into a response object.
        /// </summary>
        public static DfuErrors DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger? logger = null)
        {
            // At least one byte is needed because the return code is the first byte of the
            // response.
            if (responseFromAid.Count < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(responseFromAid), "The aid returned insufficient data in response to DfuRequestV1");
            }

            if (responseFromAid.Count - 0 < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(responseFromAid), "Data contains less than the minimum number of bytes for DfuRequestV1");
            }
            // The byte is cast straight to DfuErrors; a value with no named member still yields an
            // enum value, not an exception.
            var returnCode = (DfuErrors)responseFromAid.Array[responseFromAid.Offset];
            if (logger != null) 
            {
                logger.Debug($"Decoded DfuRequestV1Response(returnCode: DfuErrors.{returnCode})");
            }
            // Bytes after the return code are handed back to the caller; a one-byte response
            // leaves the shared empty array.
            remainingBytes = responseFromAid.Count > 1 ? responseFromAid.Skip(1) : PiccoloProtocolExtensions.EmptyByteArray;
            return returnCode;
        }

        /// <summary>
        /// Creates a command object to send to an aid device.
        /// </summary>
        public IPiccoloCommand<DfuErrors> CreateCommand(DfuRequestsV1 request, IReadOnlyList<byte> requestArgs)
        {
            // The support check comes first so no bytes are serialized for a device that lacks the
            // capability.
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            requestArgs.ThrowIfNull(nameof(requestArgs));
            _logger?.Debug($"Creating DfuRequestV1(request: DfuRequestsV1.{request}, requestArgs: {requestArgs.ToHexString()})");
            return new ExtendedPacketizationPiccoloCommand<DfuErrors>((PiccoloServiceType)ServiceId, ToBytes(request, requestArgs), _isProgrammingLockRequired, ResponseDecoder);
        }
        /// <summary>
        /// Serializes command parameters to bytes.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(DfuRequestsV1 request, IReadOnlyList<byte> requestArgs)
        {
            // Layout is cmdId, subcmdId, length, request, args; the first two bytes repeat CmdId
            // and SubcmdId.
            var data = new List<byte>
            {
                26,
                6
            };

            // Convert request to bytes
            byte lengthOfRequest = (byte)(requestArgs.Count + 1); // request (1 byte) + requestArgs
            // The length counts the request byte plus the args, e.g. 2 args give 3. The cast wraps
            // above 255 bytes, so args longer than 254 produce a wrong length.
            data.Add(lengthOfRequest);

            // Only the lowest byte of the request value is written.
            data.AddRange(((int)request).ToBigEndianBytes(1)); // dfuRequest

            data.AddRange(requestArgs); // requestArgs

            return data;
        }
        /// <summary>
        /// Deserializes bytes to command parameters. The remaining bytes that were not deserialized are sliced from the provided collection of bytes.
        /// </summary>
        public static (byte LengthOfRequest, DfuRequestsV1 Request, IReadOnlyList<byte> RequestParams) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }

            // The whole length byte is read, matching the length written by ToBytes.
            var lengthOfRequest = (byte)(((uint)(bytes.Array[bytes.Offset + 2])));
            // With fewer than 4 bytes the request falls back to value 0.
            var request = (DfuRequestsV1)(bytes.Count >= 4 ? bytes.Array[bytes.Offset + 3] : 0);
            // Takes lengthOfRequest - 1 args after the request byte; Take stops early if the input
            // is shorter than the length claims.
            var requestParams = bytes.Count < 4 ? Array.Empty<byte>() : bytes.Skip(4).Take(lengthOfRequest - 1).ToArray();

            // The remaining bytes that were not deserialized
            remainingBytes = bytes.Count > (lengthOfRequest + 3) ? bytes.Skip(lengthOfRequest + 3) : PiccoloProtocolExtensions.EmptyByteArray;

            return (lengthOfRequest, request, requestParams);
        }
    }
}
