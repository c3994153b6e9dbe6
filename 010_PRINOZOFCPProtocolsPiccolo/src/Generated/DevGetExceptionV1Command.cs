/*
 * Builds and decodes the DevGetExceptionV1 request, the single byte 7 sent to service 2. The
 * constructor records whether capability 7 is in the given set, and CreateCommand refuses to build
 * the command without it. GetExceptionAsync builds the command and passes it to the command
 * processor. Each reply goes through ResponseDecoder to DecodeResponseFromAid, which builds a
 * DevGetExceptionV1BaseResponse from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Serialization;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
// ReSharper disable BuiltInTypeReferenceStyle

// ReSharper disable once CheckNamespace
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    // ReSharper disable once InconsistentNaming
    internal class DevGetExceptionV1Command : IDevGetExceptionV1Command, IIsSupportedCommand
    {
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// The value looked up in the capability set passed to the constructor.
        /// </summary>
        public const int CapabilityBitIndex = 7;

        public bool IsSupported { get; }

        public DevGetExceptionV1Command(IPiccoloCommandProcessor commandProcessor,
            ISet<int> capabilities,
            ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// If the command is unsupported, CreateCommand throws synchronously here, before any task
        /// is returned.
        /// </summary>
        public Task<IDevGetExceptionV1BaseResponse> GetExceptionAsync()
        {
            var command = CreateCommand();
            _logger?.Debug($"Executing DevGetExceptionV1()");
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        /// <summary>
        /// Instance wrapper matching the decoder delegate that CreateCommand passes on. It supplies
        /// this command's logger to the static decoder.
        /// </summary>
        private IDevGetExceptionV1BaseResponse ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes) => DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);

        /// <summary>
        /// Static, so a reply can be decoded without a command instance. The logger is optional and
        /// only writes one debug line.
        /// </summary>
        public static IDevGetExceptionV1BaseResponse DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger=null)
        {
            remainingBytes = PiccoloProtocolExtensions.EmptyByteArray;

            var decoded = new DevGetExceptionV1BaseResponse(responseFromAid, out remainingBytes);
            logger?.Debug($"Decoded {decoded}");
            return decoded;
        }

        public IPiccoloCommand<IDevGetExceptionV1BaseResponse> CreateCommand()
        {
            if (!IsSupported) throw new PiccoloProtocolCommandException("Command not supported");

            _logger?.Debug("Creating DevGetExceptionV1()");

            // The ServiceId byte is cast to PiccoloServiceType and sent with the one-byte request,
            // the lock flag and ResponseDecoder.
            return new ExtendedPacketizationPiccoloCommand<IDevGetExceptionV1BaseResponse>((PiccoloServiceType) ServiceId, ToBytes(), _isProgrammingLockRequired, ResponseDecoder);
        }

        // ServiceId
        public static byte ServiceId { get; } = 2;
        // CmdId = 7 (0x7)
        public static byte CmdId { get; } = 7;

        public static IReadOnlyList<byte> ToBytes()
        {
            // For those requests with no parameters, cmdId will be the only byte
            return new List<byte>{CmdId};
        }

        /// <summary>
        /// Checks only the first byte against CmdId. Anything after it is returned as remaining
        /// bytes.
        /// </summary>
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId) throw new PiccoloProtocolCommandException("Unexpected cmdId value");

            // For those requests with no parameters, cmdId will be the only byte
            remainingBytes = bytes.Count > 1 ? bytes.Skip(1) : PiccoloProtocolExtensions.EmptyByteArray;
        }
    }
}
