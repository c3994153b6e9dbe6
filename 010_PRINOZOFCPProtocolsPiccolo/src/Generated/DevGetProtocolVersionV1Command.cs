/*
 * Reads the protocol version from the device and caches it as a System.Version. The getter returns
 * the cache unless forceRead is set. Otherwise it sends a one-byte request, command id 3 on
 * service 2, through the command processor. The reply is length-prefixed: the first byte gives how
 * many bytes follow, and up to four version bytes are read after it. The private decoder both
 * parses and stores the result, so only commands created here refresh the cache.
 * ClearCachedResponse sends the next call back to the device.
 */
#pragma warning disable CS0162 // Unreachable code detected
#pragma warning disable CS0219 // Variable is assigned but its value is never used

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using Nito.AsyncEx;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class DevGetProtocolVersionV1Command : IDevGetProtocolVersionV1Command, IIsSupportedCommand, ICommandWithCachedResponse
    {
        /// <summary>
        /// IsSupported is fixed at construction by whether the capability set contains index 3.
        /// </summary>
        public const int CapabilityBitIndex = 3;

        public bool IsSupported { get; }
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;
        public static byte ServiceId { get; } = 2;
        public static byte CmdId { get; } = 3;
        #region Constructors

        public DevGetProtocolVersionV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        #endregion

        #region Cache Control

        /// <summary>
        /// Guards the cached Version, because the async getter and the synchronous decoder and
        /// clear calls can touch it at the same time.
        /// </summary>
        private readonly AsyncLock _cacheLock = new AsyncLock();
        private Version _cachedResponse = null;

        public void ClearCachedResponse()
        {
            using (_cacheLock.Lock())
            {
                _cachedResponse = null;
            }
        }

        #endregion

        #region IsSupported members
        
        #endregion

        #region CreateCommand members
        
        #endregion

        
        #region GetProtocolVersionV1 members

        public async Task<Version> GetProtocolVersionAsync(bool forceRead = false)
        {
            // The cache check runs under the lock, but the lock is released before the device
            // call. Concurrent callers that find an empty cache may each send a request, and the
            // last reply decoded is the one kept.
            using (await _cacheLock.LockAsync().ConfigureAwait(false))
            {
                if (!forceRead && _cachedResponse != null) return _cachedResponse;
            }

            // Throws when the capability is missing. Since the method is async, the caller sees
            // the exception when awaiting the task.
            var command = CreateCommand();
            _logger?.Debug("Executing DevGetProtocolVersionV1()");
            return await _commandProcessor.ExecuteCommandAsync(command, default).ConfigureAwait(false);
        }

        /// <summary>
        /// Passed to the command as its decoder, so each decoded reply replaces the cached value.
        /// </summary>
        private Version ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            var result = DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
            using (_cacheLock.Lock())
            {
                _cachedResponse = result;
            }

            return result;
        }

        public static Version DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            if (responseFromAid.Count < 1) throw new ArgumentOutOfRangeException(nameof(responseFromAid), $"The aid returned insufficient data in response to DevGetProtocolVersionV1");
            if (responseFromAid.Count < 1) throw new ArgumentOutOfRangeException(nameof(responseFromAid), $"Data contains less than the minimum number of bytes for DevGetProtocolVersionV1");
            var length = responseFromAid.Array[responseFromAid.Offset];
            // The declared length must fit in the segment. For example, a length byte of 4 needs
            // at least 5 bytes.
            if (responseFromAid.Count < length + 1) throw new ArgumentOutOfRangeException(nameof(responseFromAid), $"The aid returned insufficient data for DevGetProtocolVersionV1");
            // Each field becomes zero when the segment is too short to hold it. For the reply [2,
            // 1, 0] the length check passes, primary is 1, branch is 0, and major and minor
            // default to 0.
            var primary = responseFromAid.Count < 2 ? (byte)0 : responseFromAid.Array[responseFromAid.Offset + 1];
            var branch = responseFromAid.Count < 3 ? (byte)0 : responseFromAid.Array[responseFromAid.Offset + 2];
            var major = responseFromAid.Count < 4 ? (byte)0 : responseFromAid.Array[responseFromAid.Offset + 3];
            var minor = responseFromAid.Count < 5 ? (byte)0 : responseFromAid.Array[responseFromAid.Offset + 4];
            logger?.Debug($"Decoded DevGetProtocolVersionV1Response(primary: {primary}, branch: {branch}, major: {major}, minor: {minor})");
            // Consumes the length byte plus the declared body and returns anything after it. For
            // [4, 3, 2, 1, 0, 9, 9] five bytes are consumed and [9, 9] is returned. For [2, 1, 0]
            // nothing remains.
            remainingBytes = responseFromAid.Count > Math.Max(1, length+1) ? responseFromAid.Skip(Math.Max(1, length+1)) : PiccoloProtocolExtensions.EmptyByteArray;
            // Maps primary, branch, major and minor onto Version's four parts in that order, so
            // [4, 3, 2, 1, 0] yields 3.2.1.0.
            return new Version(primary, branch, major, minor);
        }
        #endregion
        #region CreateCommand
        
        public IPiccoloCommand<Version> CreateCommand()
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            _logger?.Debug($"Creating DevGetProtocolVersionV1()");
            // The request carries only the command id, and the private decoder is attached so the
            // reply updates the cache.
            return new ExtendedPacketizationPiccoloCommand<Version>((PiccoloServiceType)ServiceId, ToBytes(), _isProgrammingLockRequired, ResponseDecoder);
        }

        #endregion

        #region Command Payload Encoder/Decoder
        public static IReadOnlyList<byte> ToBytes()
        {
            var bytes = new List<byte>();
            // The whole request payload is the single byte 3.
            bytes.Add(CmdId);
            // No data required for DevGetProtocolVersionV1Command
            return bytes;
        }

        /// <summary>
        /// Checks that the first byte is command id 3 and returns the rest as the remainder.
        /// </summary>
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // Verify that the cmdId is for the correct command
            var cmdId = bytes.Array[bytes.Offset];
            if (cmdId != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }
            remainingBytes = bytes.Count > 1 ? bytes.Skip(1) : PiccoloProtocolExtensions.EmptyByteArray;
        }
        #endregion
    }
}
