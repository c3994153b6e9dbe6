/*
 * Fetches fitting compatibility data from the device as a raw byte array, without caching. The
 * request is the single command id 6 on service 2. The reply is length-prefixed, and the bytes
 * after the prefix are copied out only when the segment holds at least six bytes. Support depends
 * on capability index 6, and when it is absent CreateCommand throws before anything is sent.
 */
#pragma warning disable CS0162 // Unreachable code detected
#pragma warning disable CS0219 // Variable is assigned but its value is never used

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class InternalDevGetFittingCompatibilityV1Command : IInternalDevGetFittingCompatibilityV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// Read once in the constructor: IsSupported is true only if the capability set contains 6.
        /// </summary>
        public const int CapabilityBitIndex = 6;

        public bool IsSupported { get; }
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;
        public static byte ServiceId { get; } = 2;
        public static byte CmdId { get; } = 6;
        #region Constructors

        public InternalDevGetFittingCompatibilityV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        #endregion

        #region IsSupported members
        
        #endregion

        #region CreateCommand members
        
        #endregion

        
        #region GetFittingCompatibilityV1 members

        /// <summary>
        /// The method is not async, so an unsupported capability throws from this call itself
        /// rather than from the returned task. Each call goes to the device.
        /// </summary>
        public Task<byte[]> GetFittingCompatibilityAsync()
        {
            var command = CreateCommand();
            _logger?.Debug("Executing DevGetFittingCompatibilityV1()");
            return _commandProcessor.ExecuteCommandAsync(command, default);
        }

        /// <summary>
        /// This is the decoder handed to the command. It only forwards to the static parser along
        /// with this instance's logger and keeps no state.
        /// </summary>
        private byte[] ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }

        public static byte[] DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            if (responseFromAid.Count < 1) throw new ArgumentOutOfRangeException(nameof(responseFromAid), $"The aid returned insufficient data in response to DevGetFittingCompatibilityV1");
            if (responseFromAid.Count < 1) throw new ArgumentOutOfRangeException(nameof(responseFromAid), $"Data contains less than the minimum number of bytes for DevGetFittingCompatibilityV1");
            var length = responseFromAid.Array[responseFromAid.Offset];
            // The segment must hold the length byte plus the declared count. For example, a length
            // of 5 needs six bytes.
            if (responseFromAid.Count < length + 1) throw new ArgumentOutOfRangeException(nameof(responseFromAid), $"The aid returned insufficient data for DevGetFittingCompatibilityV1");
            // A segment shorter than six bytes yields an empty array rather than an error.
            // Otherwise the info bytes are taken starting just after the length byte, at offset 1.
            var info = responseFromAid.Count < 6 ? Array.Empty<byte>() : responseFromAid.TakeRange(1, 6).ToArray();
            logger?.Debug($"Decoded DevGetFittingCompatibilityV1Response(info: {info.ToHexString(" ")})");
            // Consumes the length byte plus the declared body and returns anything after it. The
            // reply [0] passes every check, gives empty info and leaves nothing.
            remainingBytes = responseFromAid.Count > Math.Max(1, length+1) ? responseFromAid.Skip(Math.Max(1, length+1)) : PiccoloProtocolExtensions.EmptyByteArray;
            return info;
        }
        #endregion
        #region CreateCommand
        
        public IPiccoloCommand<byte[]> CreateCommand()
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            _logger?.Debug($"Creating DevGetFittingCompatibilityV1()");
            // The payload is the command id alone, and the forwarding decoder is attached for the
            // reply.
            return new ExtendedPacketizationPiccoloCommand<byte[]>((PiccoloServiceType)ServiceId, ToBytes(), _isProgrammingLockRequired, ResponseDecoder);
        }

        #endregion

        #region Command Payload Encoder/Decoder
        public static IReadOnlyList<byte> ToBytes()
        {
            var bytes = new List<byte>();
            // The whole request payload is the single byte 6.
            bytes.Add(CmdId);
            // No data required for InternalDevGetFittingCompatibilityV1Command
            return bytes;
        }

        /// <summary>
        /// Reads a request payload back, checking that the first byte is command id 6 and returning
        /// everything after it.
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
