using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Implementation of the AfsGetVersionV1 API
    /// </summary>
    internal class AfsGetVersionV1Command : IAfsGetVersionV1Command
    {
        /// <summary>
        /// Capability bit 0; if the unit does not report it, CreateCommand throws.
        /// </summary>
        public const int CapabilityBitIndex = 0;
        /// <summary>
        /// Reading the version does not require the programming lock.
        /// </summary>
        private readonly bool _isProgrammingLockRequired = false;

        public bool IsSupported { get; }
        public static byte ServiceId { get; } = 2;
        public static byte CmdId { get; } = 32;

        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public AfsGetVersionV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // Read once at construction.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// Returns a version number that identifies the version of the AFS specification that is supported.
        /// The version allows the AID to determine if a file system format supported by the UUT is able to be decoded by the AFS layer. Files stored in a file system can only be decoded if the major version it was encoded under matches the version of the AFS layer, and if the minor version it was encoded under matches the version of the AFS layer.
        /// AFS Protocol Document Section 5.3.2
        /// </summary>
        public Task<Version> GetVersionAsync()
        {
            var command = CreateCommand();
            _logger?.Debug("Executing AfsGetVersionV1()");
            // No cancellation token is passed through.
            return _commandProcessor.ExecuteCommandAsync(command, CancellationToken.None);
        }

        private Version ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }

        /// <summary>
        /// The response is two bytes, major then minor, and any further bytes are returned unread.
        /// </summary>
        public static Version DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            // A response shorter than 2 bytes is rejected before any read, so the index reads
            // below stay in range.
            if (responseFromAid.Count < 2)
            {
                throw new ArgumentOutOfRangeException(nameof(responseFromAid), "The aid returned insufficient data in response to AfsGetVersionV1");
            }

            var major = responseFromAid.Array[responseFromAid.Offset];
            var minor = responseFromAid.Array[responseFromAid.Offset + 1];
            logger?.Debug($"Decoded AfsGetVersionV1Response(major: {major}, minor: {minor})");
            remainingBytes = responseFromAid.Count > 2 ? responseFromAid.Skip(2) : PiccoloProtocolExtensions.EmptyByteArray;

            // Bytes 1 and 2 give Version 1.2; the build and revision parts are left undefined.
            return new Version(major, minor);
        }

        public IPiccoloCommand<Version> CreateCommand()
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            _logger?.Debug("Creating AfsGetVersionV1()");
            return new ExtendedPacketizationPiccoloCommand<Version>((PiccoloServiceType)ServiceId,
                ToBytes(),
                _isProgrammingLockRequired,
                ResponseDecoder);
        }

        /// <summary>
        /// The request body is the command id byte alone.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes()
        {
            return new List<byte>
            {
                CmdId
            };
        }

        /// <summary>
        /// No length check is made, so an empty segment fails with an index error.
        /// </summary>
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            // A single-byte input leaves the empty remainder.
            remainingBytes = bytes.Count > 1 ? bytes.Skip(1): PiccoloProtocolExtensions.EmptyByteArray;
        }
    }
}
