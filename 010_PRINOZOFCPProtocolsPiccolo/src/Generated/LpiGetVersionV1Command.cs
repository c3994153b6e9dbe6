/*
 * Reads the logical parameter interface version (service 2, command 64) and caches the decoded
 * reply. GetVersionAsync returns the cached reply unless forceRead is set or nothing is cached;
 * otherwise it builds the one-byte request and awaits the processor. ResponseDecoder is the only
 * place that fills the cache, doing so whenever the processor decodes a reply. ClearCachedResponse
 * empties it. All three guard the cached reply with _cacheLock.
 */
#pragma warning disable 1591
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using PRINOZO.Common.Logging;
    using Nito.AsyncEx;

    using PRINOZO.FCP.Protocols.Piccolo.Commands;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    // Command Referenz:LogicalParamRead Service ID:2 Cmd ID:64 
    internal class LpiGetVersionV1Command : ILpiGetVersionV1Command, IIsSupportedCommand, ICommandWithCachedResponse
    {
        public const int CapabilityBitIndex = 0;

        public static byte ServiceId { get; } = 2;

        public static byte CmdId { get; } = 64;

        public bool IsSupported { get; }

        /// <summary>
        /// Null means no reply is cached. ResponseDecoder sets it and ClearCachedResponse resets
        /// it.
        /// </summary>
        private ILpiGetVersionV1Response _cachedResponse = null;

        private readonly AsyncLock _cacheLock = new AsyncLock();

        private readonly bool _isProgrammingLockRequired;

        private readonly IPiccoloCommandProcessor _commandProcessor;

        private readonly ICategorizedLogger _logger;

        public LpiGetVersionV1Command(
            IPiccoloCommandProcessor commandProcessor,
            ISet<int> capabilities,
            ICategorizedLogger logger)
        {
            this._commandProcessor = commandProcessor;
            _logger = logger;
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        public async Task<ILpiGetVersionV1Response> GetVersionAsync(
            bool forceRead = false)
        {
            // The lock covers only the cache check and is released before the command runs.
            // AsyncLock is not reentrant, and ResponseDecoder takes the same lock to store the
            // reply, so holding it across the command would make that store wait on this caller.
            // Two callers that both miss will each send a request, and the later decode overwrites
            // the cache.
            using(await _cacheLock.LockAsync().ConfigureAwait(false))
            {
                // forceRead skips the cached reply, but the new reply still replaces it once
                // decoded.
                if (!forceRead && _cachedResponse != null)
                {
                    return _cachedResponse;
                }
            }

            var command = CreateCommand();

            this._logger?.Debug("Executing LpiGetVersionV1()");
            return await this._commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }

        private ILpiGetVersionV1Response ResponseDecoder(
            ArraySegment<byte> responseFromAid,
            out ArraySegment<byte> remainingBytes)
        {
            var retVal = DecodeResponseFromAid(
                responseFromAid, 
                out remainingBytes, 
                _logger);

            // The decoder is synchronous, so it takes the lock synchronously. A reply decoded for
            // any command built by CreateCommand lands in the cache, even one not started from
            // GetVersionAsync.
            using (_cacheLock.Lock())
            {
                _cachedResponse = retVal;
            }

            return retVal;
        }

        public static ILpiGetVersionV1Response DecodeResponseFromAid(
            ArraySegment<byte> responseFromAid,
            out ArraySegment<byte> remainingBytes,
            ICategorizedLogger logger = null)
        {
            var decodedCommand = new LpiGetVersionV1Response(responseFromAid, out remainingBytes);

            logger?.Debug($"Decoded {decodedCommand}");

            return decodedCommand;
        }

        // packed byte
        public IPiccoloCommand<ILpiGetVersionV1Response> CreateCommand()
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            this._logger?.Debug("Creating LpiGetVersionV1()");
            return new ExtendedPacketizationPiccoloCommand<ILpiGetVersionV1Response>(
                (PiccoloServiceType)ServiceId,
                ToBytes(),
                this._isProgrammingLockRequired,
                ResponseDecoder);
        }

        public static IReadOnlyList<byte> ToBytes()
        {

            // 0x40 is 64, the CmdId that FromBytes checks. The request carries no other fields.
            return new List<byte> { 0x40 };
        }

        /// <summary>
        /// Only checks the command byte and reports anything after it as the remainder, since the
        /// request has no fields.
        /// </summary>
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            remainingBytes = bytes.Count > 1 ? bytes.Skip( 1) : PiccoloProtocolExtensions.EmptyByteArray;

        }

        public void ClearCachedResponse()
        {
            // Taken under the lock so a reset cannot interleave with a decoder storing a reply.
            // The next GetVersionAsync then queries the device.
            using (_cacheLock.Lock())
            {
                _cachedResponse = null;
            }
        }
    }
}
