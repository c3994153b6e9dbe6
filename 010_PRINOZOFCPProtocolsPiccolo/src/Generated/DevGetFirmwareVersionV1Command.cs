/*
 * Requests the device's active firmware version and caches the decoded result. The public getter
 * returns the cached value unless forceRead is set. Otherwise it builds a one-byte command for
 * service 2 and lets the command processor execute it. The decoder handed to that command parses
 * the six-byte reply into platform, program, milestone, revision and a 16-bit build id, and stores
 * the result in the cache, so the cache is filled only through commands created by this instance.
 * ClearCachedResponse empties the cache so the next call goes back to the device.
 */
#pragma warning disable CS0162 // Unreachable code detected
#pragma warning disable CS0219 // Variable is assigned but its value is never used

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using Nito.AsyncEx;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class DevGetFirmwareVersionV1Command : IDevGetFirmwareVersionV1Command, IIsSupportedCommand, ICommandWithCachedResponse
    {
        /// <summary>
        /// Support is decided once, at construction, by whether the device's capability set
        /// contains this index.
        /// </summary>
        public const int CapabilityBitIndex = 5;

        public bool IsSupported { get; }
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;
        public static byte ServiceId { get; } = 2;
        public static byte CmdId { get; } = 5;
        #region Constructors

        public DevGetFirmwareVersionV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        #endregion

        #region Cache Control

        /// <summary>
        /// AsyncLock guards the cache, because the async getter and the synchronous decoder and
        /// clear calls can touch it at the same time.
        /// </summary>
        private readonly AsyncLock _cacheLock = new AsyncLock();
        private FirmwareVersion _cachedResponse = null;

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

        
        #region GetFirmwareVersionV1 members

        public async Task<FirmwareVersion> GetFirmwareVersionAsync(bool forceRead = false)
        {
            // The lock is held only while the cache is read and is released before the command
            // runs. Two callers that find an empty cache at the same time can therefore both send
            // the command, and whichever reply is decoded last stays cached.
            using (await _cacheLock.LockAsync().ConfigureAwait(false))
            {
                if (!forceRead && _cachedResponse != null) return _cachedResponse;
            }

            // Throws when the capability is missing. Because the method is async, the exception
            // surfaces when the returned task is awaited.
            var command = CreateCommand();
            _logger?.Debug("Executing DevGetFirmwareVersionV1()");
            // The command carries ResponseDecoder, so decoding its reply also refreshes the cache.
            return await _commandProcessor.ExecuteCommandAsync(command, default).ConfigureAwait(false);
        }

        /// <summary>
        /// This instance wrapper is the decoder given to the command object. It parses through the
        /// static decoder and then caches the result under the lock.
        /// </summary>
        private FirmwareVersion ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            var result = DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
            using (_cacheLock.Lock())
            {
                _cachedResponse = result;
            }

            return result;
        }

        public static FirmwareVersion DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            // The reply has no length prefix. Exactly six bytes are decoded: platform, program,
            // milestone and revision as single bytes at offsets 0-3, and the build id as a 16-bit
            // value at 4-5.
            if (responseFromAid.Count < 6) throw new ArgumentOutOfRangeException(nameof(responseFromAid), $"The aid returned insufficient data in response to DevGetFirmwareVersionV1");
            if (responseFromAid.Count < 6) throw new ArgumentOutOfRangeException(nameof(responseFromAid), $"Data contains less than the minimum number of bytes for DevGetFirmwareVersionV1");
            var platform = responseFromAid.Array[responseFromAid.Offset];
            var program = responseFromAid.Array[responseFromAid.Offset + 1];
            var milestone = responseFromAid.Array[responseFromAid.Offset + 2];
            var revision = responseFromAid.Array[responseFromAid.Offset + 3];
            var buildId = responseFromAid.GetUInt16(4, true);
            logger?.Debug($"Decoded DevGetFirmwareVersionV1Response(platform: {platform}, program: {program}, milestone: {milestone}, revision: {revision}, buildId: {buildId})");
            // Anything past the six bytes is handed back. For example, an 8-byte reply leaves 2
            // bytes.
            remainingBytes = responseFromAid.Count > 6 ? responseFromAid.Skip(6) : PiccoloProtocolExtensions.EmptyByteArray;
            return new FirmwareVersion(platform, program, milestone, revision, buildId);
        }
        #endregion
        #region CreateCommand
        
        public IPiccoloCommand<FirmwareVersion> CreateCommand()
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            _logger?.Debug($"Creating DevGetFirmwareVersionV1()");
            // The payload is just the command id. ServiceId 2 is cast to the service enum.
            return new ExtendedPacketizationPiccoloCommand<FirmwareVersion>((PiccoloServiceType)ServiceId, ToBytes(), _isProgrammingLockRequired, ResponseDecoder);
        }

        #endregion

        #region Command Payload Encoder/Decoder
        public static IReadOnlyList<byte> ToBytes()
        {
            var bytes = new List<byte>();
            // The whole request payload is the single byte 5.
            bytes.Add(CmdId);
            // No data required for DevGetFirmwareVersionV1Command
            return bytes;
        }

        /// <summary>
        /// Reads a request payload back. It checks that the first byte is this command's id and
        /// returns everything after it.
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
