/*
 * Reads a firmware version record from the device through command id 11 on service 2, gated on
 * capability index 9. The reply has no length prefix and is decoded as exactly six bytes into a
 * FirmwareVersion, using the same layout as the active-firmware query. Nothing is cached, so every
 * call goes through the command processor to the device. FromBytes and ToBytes handle the one-byte
 * request payload in both directions.
 */
#pragma warning disable CS0162 // Unreachable code detected
#pragma warning disable CS0219 // Variable is assigned but its value is never used

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class InternalDevGetInactiveFirmwareVersionV1Command : IInternalDevGetInactiveFirmwareVersionV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// IsSupported is set once in the constructor by whether the capability set contains 9.
        /// </summary>
        public const int CapabilityBitIndex = 9;

        public bool IsSupported { get; }
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;
        public static byte ServiceId { get; } = 2;
        public static byte CmdId { get; } = 11;
        #region Constructors

        public InternalDevGetInactiveFirmwareVersionV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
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

        
        #region GetInactiveFirmwareVersionV1 members

        /// <summary>
        /// The method is not async, so a missing capability throws from this call directly instead
        /// of faulting the returned task.
        /// </summary>
        public Task<FirmwareVersion> GetInactiveFirmwareVersionAsync()
        {
            var command = CreateCommand();
            _logger?.Debug("Executing DevGetInactiveFirmwareVersionV1()");
            return _commandProcessor.ExecuteCommandAsync(command, default);
        }

        /// <summary>
        /// Forwards to the static parser with this instance's logger. Unlike the cached commands,
        /// it stores nothing.
        /// </summary>
        private FirmwareVersion ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }

        public static FirmwareVersion DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            // Needs at least six bytes: four single-byte fields at offsets 0-3 and a 16-bit build
            // id at 4-5.
            if (responseFromAid.Count < 6) throw new ArgumentOutOfRangeException(nameof(responseFromAid), $"The aid returned insufficient data in response to DevGetInactiveFirmwareVersionV1");
            if (responseFromAid.Count < 6) throw new ArgumentOutOfRangeException(nameof(responseFromAid), $"Data contains less than the minimum number of bytes for DevGetInactiveFirmwareVersionV1");
            var platform = responseFromAid.Array[responseFromAid.Offset];
            var program = responseFromAid.Array[responseFromAid.Offset + 1];
            var milestone = responseFromAid.Array[responseFromAid.Offset + 2];
            var revision = responseFromAid.Array[responseFromAid.Offset + 3];
            var buildId = responseFromAid.GetUInt16(4, true);
            logger?.Debug($"Decoded DevGetInactiveFirmwareVersionV1Response(platform: {platform}, program: {program}, milestone: {milestone}, revision: {revision}, buildId: {buildId})");
            // Bytes past the sixth are returned to the caller. For example, a 9-byte reply leaves
            // 3 bytes.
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

            _logger?.Debug($"Creating DevGetInactiveFirmwareVersionV1()");
            // The request payload is just the command id, with the forwarding decoder attached for
            // the reply.
            return new ExtendedPacketizationPiccoloCommand<FirmwareVersion>((PiccoloServiceType)ServiceId, ToBytes(), _isProgrammingLockRequired, ResponseDecoder);
        }

        #endregion

        #region Command Payload Encoder/Decoder
        public static IReadOnlyList<byte> ToBytes()
        {
            var bytes = new List<byte>();
            // The whole request payload is the single byte 11.
            bytes.Add(CmdId);
            // No data required for InternalDevGetInactiveFirmwareVersionV1Command
            return bytes;
        }

        /// <summary>
        /// Checks that the first byte is command id 11 and returns the rest, or an empty segment
        /// when the payload is one byte.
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
