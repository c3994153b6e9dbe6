/*
 * Builds and runs the request for a file's header attributes, following the same path as the
 * directory request. The constructor sets IsSupported from capability bit 12. CreateCommand
 * refuses unsupported use and wraps the one-byte payload together with the instance
 * ResponseDecoder. That decoder passes reply bytes to DecodeResponseFromAid, which parses them
 * into an AfsGetFileAttributesV1Response. Unlike the directory request, this command is created
 * with the programming-lock flag set.
 */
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
    /// Implementation of the AfsGetFileAttributesV1 API
    /// </summary>
    internal class AfsGetFileAttributesV1Command : IAfsGetFileAttributesV1Command
    {
        public const int CapabilityBitIndex = 12;
        public bool IsSupported { get; }
        public static byte ServiceId { get; } = 2;
        public static byte CmdId { get; } = 44;
        /// <summary>
        /// Handed as true to the command's programming-lock parameter, which is the one difference
        /// from the directory and version requests in how the command is built.
        /// </summary>
        private readonly bool _isProgrammingLockRequired = true;

        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// Construct a new AFS Command
        /// </summary>
        public AfsGetFileAttributesV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// Returns a file's file header.
        /// file headers replace stat, they do not need the flags parameter from prior versions as the file and file header are linked by the locator.
        /// AFS Protocol Document Section 5.8.1
        /// </summary>
        public Task<IAfsGetFileAttributesV1Response> GetFileAttributesAsync()
        {
            // CreateCommand runs first, so an unsupported device gets
            // PiccoloProtocolCommandException before the processor is called at all.
            var command = CreateCommand();
            _logger?.Debug("Executing AfsGetFileAttributesV1()");
            return _commandProcessor.ExecuteCommandAsync(command, CancellationToken.None);
        }

        private IAfsGetFileAttributesV1Response ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }

        public static IAfsGetFileAttributesV1Response DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            // The response constructor checks the length byte and the field ranges, and sets
            // remainingBytes to whatever follows the record.
            var response = new AfsGetFileAttributesV1Response(responseFromAid, out remainingBytes);
            logger?.Debug($"Decoded {response}");
            return response;
        }

        public IPiccoloCommand<IAfsGetFileAttributesV1Response> CreateCommand()
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            _logger?.Debug("Creating AfsGetFileAttributesV1()");
            return new ExtendedPacketizationPiccoloCommand<IAfsGetFileAttributesV1Response>((PiccoloServiceType)ServiceId,
                ToBytes(),
                _isProgrammingLockRequired,
                ResponseDecoder);
        }

        public static IReadOnlyList<byte> ToBytes()
        {
            return new List<byte>
            {
                CmdId
            };
        }

        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            // Strips request byte 44; a longer segment yields the rest, and a single byte yields
            // the shared empty segment.
            remainingBytes = bytes.Count > 1 ? bytes.Skip(1): PiccoloProtocolExtensions.EmptyByteArray;
        }
    }
}
