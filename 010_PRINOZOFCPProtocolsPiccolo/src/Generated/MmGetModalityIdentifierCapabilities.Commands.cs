/*
 * Requests the set of modality identifiers the device supports and caches the answer in this
 * command object. GetModalityIdentifierCapabilitiesAsync returns the cached set unless forceRead
 * is set or nothing is cached yet. Otherwise it builds the request, sends it through the command
 * processor and stores the result. An AsyncLock guards each read and write of the cache, and
 * ClearCachedResponse empties the cache so the next call goes to the device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Serialization;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using Nito.AsyncEx;
using NotNullAttribute = System.Diagnostics.CodeAnalysis.NotNullAttribute;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal  class MmGetModalityIdentifierCapabilitiesV1Command : IMmGetModalityIdentifierCapabilitiesV1Command, IIsSupportedCommand, ICommandWithCachedResponse
    {
        /// <summary>
        /// This lock is held only around cache reads and writes, never while the device request is
        /// outstanding.
        /// </summary>
        private readonly AsyncLock _cacheLock = new AsyncLock();

        public const int CapabilityBitIndex = 5;
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;
        /// <summary>
        /// Null means nothing is cached. The field is set after each completed request and reset by
        /// ClearCachedResponse.
        /// </summary>
        private ISet<int> _cachedResponse;
        public bool IsSupported { get; }

        public MmGetModalityIdentifierCapabilitiesV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;

            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        public async Task<ISet<int>> GetModalityIdentifierCapabilitiesAsync(bool forceRead = false)
        {
            using (await _cacheLock.LockAsync().ConfigureAwait(false))
            {
                // forceRead skips this lookup, but the fresh result below still replaces the
                // cache.
                if (!forceRead && _cachedResponse != null)
                {
                    return _cachedResponse;
                }
            }

            // The lock is released before sending, so two callers that both miss the cache each
            // send a request, and the later response is the one left cached. If CreateCommand or
            // the request throws, the cache stays as it was.
            var command = CreateCommand();

            _logger?.Debug($"Executing MmGetModalityIdentifierCapabilitiesV1()");

            var response = await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);

            using (await _cacheLock.LockAsync().ConfigureAwait(false))
            {
                _cachedResponse = response;
            }

            return response;
        }

        public IPiccoloCommand<ISet<int>> CreateCommand()
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            _logger?.Debug($"Creating MmGetModalityIdentifierCapabilitiesV1()");

            return new ExtendedPacketizationPiccoloCommandReturningSetOfInts((PiccoloServiceType)ServiceId, ToBytes(), _isProgrammingLockRequired);
        }

        public static byte ServiceId => 2;

        public static byte CmdId => 27;

        /// <summary>
        /// The request frame is 27 then 5.
        /// </summary>
        public static byte SubcmdId => 5;

        public static IReadOnlyList<byte> ToBytes()
        {
            return new List<byte>
                   {
                       CmdId,
                       SubcmdId
                   };
        }

        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }
            if (bytes.Array[bytes.Offset+1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }

            remainingBytes = bytes.Count > 2
                ? bytes.Skip(2)
                : PiccoloProtocolExtensions.EmptyByteArray;

        }

        public void ClearCachedResponse()
        {
            // Uses the synchronous Lock because this method is not async; it blocks while an async
            // caller holds the lock.
            using (_cacheLock.Lock())
            {
                _cachedResponse = null;
            }
        }
    }
}
