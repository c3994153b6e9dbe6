/*
 * Builds and runs the request for the flash file directory. The capability set given at
 * construction decides whether a command may be created, and the request payload is the single
 * command byte. GetDirectoryAsync calls CreateCommand, which throws when the capability is absent,
 * and then passes the command to the processor. The command carries ResponseDecoder, which
 * forwards reply bytes to the static DecodeResponseFromAid. The static ToBytes and FromBytes
 * encode and check the request byte on their own, without needing an instance.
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
    /// Implementation of the AfsGetDirectoryV1 API
    /// </summary>
    internal class AfsGetDirectoryV1Command : IAfsGetDirectoryV1Command
    {
        /// <summary>
        /// Bit index looked up in the capabilities set passed to the constructor; IsSupported is
        /// true only when that set contains 9.
        /// </summary>
        public const int CapabilityBitIndex = 9;
        /// <summary>
        /// Handed as false to the command's programming-lock parameter in CreateCommand.
        /// </summary>
        private readonly bool _isProgrammingLockRequired = false;

        public bool IsSupported { get; }
        public static byte ServiceId { get; } = 2;
        public static byte CmdId { get; } = 41;

        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public AfsGetDirectoryV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// Get the directory of files in flash that are used for mapping logical filenames to physical addresses.
        /// </summary>
        public Task<IAfsGetDirectoryV1BaseResponse> GetDirectoryAsync()
        {
            var command = CreateCommand();
            _logger?.Debug("Executing AfsGetDirectoryV1()");
            // Passing CancellationToken.None means a caller has no way to cancel the request
            // through this method.
            return _commandProcessor.ExecuteCommandAsync(command, CancellationToken.None);
        }

        private IAfsGetDirectoryV1BaseResponse ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }

        public static IAfsGetDirectoryV1BaseResponse DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            remainingBytes = PiccoloProtocolExtensions.EmptyByteArray;
            var response = new AfsGetDirectoryV1BaseResponse(responseFromAid, out remainingBytes);
            logger?.Debug($"Decoded {response}");
            return response;
        }

        public IPiccoloCommand<IAfsGetDirectoryV1BaseResponse> CreateCommand()
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            _logger?.Debug("Creating AfsGetDirectoryV1()");
            return new ExtendedPacketizationPiccoloCommand<IAfsGetDirectoryV1BaseResponse>((PiccoloServiceType)ServiceId,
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

            // Returns everything after the command byte, or the shared empty segment when the
            // command byte was the only byte in the input.
            remainingBytes = bytes.Count > 1 ? bytes.Skip(1): PiccoloProtocolExtensions.EmptyByteArray;
        }
    }
}
