/*
 * Builds and sends a parameter-setting command whose payload is a caller-supplied byte stream. The
 * constructor decides support once from the capability set it receives. SetParametersAsync calls
 * CreateCommand, which rejects an unsupported command or a null stream, frames the bytes with
 * ToBytes and wraps them for the command processor. FromBytes reverses ToBytes: it checks the
 * leading command byte and returns everything after it as the stream.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Serialization;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using NotNullAttribute = System.Diagnostics.CodeAnalysis.NotNullAttribute;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal  class InternalLpiSetParametersV1Command : IInternalLpiSetParametersV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// Support is granted only when the capability set given to the constructor contains this
        /// index, and IsSupported stays fixed for the object's lifetime.
        /// </summary>
        public const int CapabilityBitIndex = 4;
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public InternalLpiSetParametersV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;

            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        public bool IsSupported { get; }

        public Task SetParametersAsync(IReadOnlyList<byte> paramBitstream)
        {
            // CreateCommand runs before the log line, so an unsupported command or a null stream
            // throws before anything is logged as executing.
            var command = CreateCommand(paramBitstream);

            _logger?.Debug($"Executing LpiSetParametersV1(paramBitstream: {paramBitstream.ToHexString(" ")})");

            return _commandProcessor.ExecuteCommandAsync(command);
        }

        public IPiccoloCommand<INullResponse> CreateCommand(IReadOnlyList<byte> paramBitstream)
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            paramBitstream.ThrowIfNull(nameof(paramBitstream));

            _logger?.Debug($"Creating LpiSetParametersV1(paramBitstream: {paramBitstream.ToHexString(" ")})");

            // The numeric service identifier is cast to PiccoloServiceType, and the framed bytes
            // from ToBytes become the command payload.
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(paramBitstream), _isProgrammingLockRequired);
        }

        public static byte ServiceId => 2;

        public static byte CmdId => 68;

        public static IReadOnlyList<byte> ToBytes(IReadOnlyList<byte> paramBitstream)
        {
            // The command byte comes first and the stream follows unchanged, so a 3-byte stream
            // gives a 4-byte frame.
            var bytes = new List<byte>
                        {
                            CmdId
                        };
            bytes.AddRange(paramBitstream);
            return bytes;
        }

        public static IReadOnlyList<byte> FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            // Every byte after the command byte is taken as the stream, so the remainder below is
            // always empty. For a 5-byte segment, 4 bytes are taken and 5 > 1 + 4 is false.
            var paramBitstreamBytes = bytes.Skip(1).ToArray();

            remainingBytes = bytes.Count > 1 + paramBitstreamBytes.Length
                ? bytes.Skip(1 + paramBitstreamBytes.Length)
                : PiccoloProtocolExtensions.EmptyByteArray;
                
            return paramBitstreamBytes;

        }
    }
}
