using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    // Dev Get Version Info (V1)
    internal class DevGetVersionInfoV1Command : IDevGetVersionInfoV1Command, IIsSupportedCommand, ICommandWithCachedResponse
    {
        /// <summary>
        /// The expected capabilityBitIndex for this command to be supported by the connected peer
        /// </summary>
        public const int CapabilityBitIndex = 4;
        
        /// <summary> ServiceId for the command </summary>
        public static byte ServiceId { get; } = 2;
        
        /// <summary> CmdId for the command </summary>
        public static byte CmdId { get; } = 4;

        /// <summary>
        /// Is the command availble to invoke by the connected peer
        /// </summary>
        public bool IsSupported { get; }
        
        /// <summary>
        /// Guards only _cachedResponse. It is taken asynchronously in GetVersionInfoAsync and
        /// synchronously in the decoder and ClearCachedResponse.
        /// </summary>
        readonly Nito.AsyncEx.AsyncLock _cacheLock = new Nito.AsyncEx.AsyncLock();
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly Common.Logging.ICategorizedLogger _logger;
        /// <summary>
        /// Null means nothing is cached; it is filled by every successful decode.
        /// </summary>
        private IDevGetVersionInfoV1Response _cachedResponse;

        /// <summary>
        /// Creates an instance of the Dev Get Version Info (V1) command
        /// </summary>
        /// <param name="commandProcessor">The command processor that exchanges the command and response with the AID</param>
        /// <param name="capabilities">The set of available capabilities from the connected peer</param>
        /// <param name="logger">(Optional) A logger instance to log rich details from the implementation</param>
        public DevGetVersionInfoV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, Common.Logging.ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // Capability index 4 must be present, or CreateCommand always throws.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }
        
        /// <summary>
        /// Dev Get Version Info (V1) <para />
        /// A caching command which provides the chip ID, application type and/or version info (encrypted, qSpy bits) of an AID.
        /// </summary>
        /// <param name="forceRead">Forces the implementation to ignore any potentially cached response</param>
        /// <returns>Chip ID and application type of the connected AID</returns>
        public async Task<IDevGetVersionInfoV1Response> GetVersionInfoAsync(bool forceRead = false)
        {
            // The lock is released before the command runs, so concurrent callers with an empty
            // cache can each send a request.
            using (await _cacheLock.LockAsync().ConfigureAwait(false))
                if (!forceRead && _cachedResponse != null)
                    return _cachedResponse;
            // Reached when forceRead is set or nothing is cached yet.
            var cmd = CreateCommand();
            _logger?.Debug($"Executing DevGetVersionInfoV1()");
            return await _commandProcessor.ExecuteCommandAsync(cmd).ConfigureAwait(false);
        }
        
        /// <summary>
        /// Runs from the command processor, so caching happens for any execution of a created
        /// command, not only through GetVersionInfoAsync.
        /// </summary>
        private IDevGetVersionInfoV1Response ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            var resp = DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
            // Decoding happens first, so a response that throws while decoding never replaces the
            // cache.
            using (_cacheLock.Lock())
                _cachedResponse = resp;
            return resp;
        }

        /// <summary> Decode a byte array response into a response type response argument </summary>
        /// <param name="responseFromAid">A byte array representing the response of one command request</param>
        /// <param name="remainingBytes">Bytes remaining in the response after deserializing all response arguments</param>
        /// <param name="logger">(Optional) A logger instance to log rich details from the implementation</param>
        public static IDevGetVersionInfoV1Response DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, Common.Logging.ICategorizedLogger logger = null)
        {
            var resp = new DevGetVersionInfoV1Response(responseFromAid, out remainingBytes);
            logger?.Debug($"Decoded {resp}");
            return resp;
        }
        
        /// <summary>
        /// Creates but does not execute a DevGetVersionInfoV1 instance
        /// </summary>
        public IPiccoloCommand<IDevGetVersionInfoV1Response> CreateCommand()
        {
            // Checked before any logging, so an unsupported command never reaches the processor.
            if (!IsSupported)
                throw new PiccoloProtocolCommandException($"Command not supported");
            _logger?.Debug($"Creating DevGetVersionInfoV1()");
            return new ExtendedPacketizationPiccoloCommand<IDevGetVersionInfoV1Response>(
                (PiccoloServiceType)ServiceId,
                ToBytes(),
                _isProgrammingLockRequired,
                ResponseDecoder
            );
        }

        /// <summary> Serialize the command to a byte array </summary>
        public static IReadOnlyList<byte> ToBytes()
        {
            return new List<byte> {CmdId};
        }
        
        /// <summary> Deserialize the command from a byte array </summary>
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId)
                throw new PiccoloProtocolCommandException($"Unexpected cmdId value");
            remainingBytes = bytes.Count > 1 ? bytes.Skip(1) : PiccoloProtocolExtensions.EmptyByteArray;
        }

        /// <summary>
        /// Clears any cached response for this command so the next request is a newly initiated one
        /// </summary>
        public void ClearCachedResponse()
        {
            // The next GetVersionInfoAsync call sends a new request.
            using (_cacheLock.Lock())
                _cachedResponse = null;
        }
    }
}
