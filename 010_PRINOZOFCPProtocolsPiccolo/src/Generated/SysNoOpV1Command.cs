/*
 * Sends a no-operation system request that carries no data and expects no response payload.
 * Capability bit 0 decides support and doubles as the subcommand byte, so the request is 0x10
 * 0x00. NoOpAsync builds the command through CreateCommand and hands it to the command processor.
 * Because the command type returns a null response, this class has no decoder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    [SuppressMessage("ReSharper", "ArrangeObjectCreationWhenTypeEvident")]
    internal class SysNoOpV1Command : ISysNoOpV1Command, IIsSupportedCommand
    {
        public const int CapabilityBitIndex = 0;

        public bool IsSupported { get; }

        /// <summary>
        /// Never set, so it stays false and the no-op is built without the programming-lock flag.
        /// </summary>
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public SysNoOpV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities,
            ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;

            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// The returned Task carries no value; if bit 0 is missing, CreateCommand throws before any
        /// Task is created.
        /// </summary>
        public Task NoOpAsync()
        {
            var command = this.CreateCommand();
            _logger?.Debug("Executing SysNoOpV1()");
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        public IPiccoloCommand<INullResponse> CreateCommand()
        {
            if (!IsSupported)
                throw new PiccoloProtocolCommandException("Command not supported");
            _logger?.Debug("Creating SysNoOpV1()");
            // The null-response command type is used because the reply carries nothing to decode.
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId,
                ToBytes(), _isProgrammingLockRequired);
        }

        public static IReadOnlyList<byte> ToBytes()
        {
            return new List<byte>
            {
                CmdId,
                SubcmdId
            };
        }

        /// <summary>
        /// Validates a request at the start of the segment (0x10 then 0x00) and returns the bytes
        /// after those two, or the empty array.
        /// </summary>
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId)
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            remainingBytes =
                bytes.Count > 2 ? bytes.Skip(2) : PiccoloProtocolExtensions.EmptyByteArray;
        }

        public static byte ServiceId { get; } = 0x02;

        public static byte CmdId { get; } = 0x10;

        public static byte SubcmdId { get; } = CapabilityBitIndex;
    }
}
