/*
 * Builds and runs the DFU no-op command, which sends only its command and subcommand bytes.
 * Support is fixed in the constructor from whether the capabilities set holds CapabilityBitIndex,
 * and CreateCommand throws when it does not. Unlike the status and hash commands, this one uses
 * the null-response command type, so no decoder is attached and NoOpAsync returns a plain Task.
 */
using System;
using System.Collections.Generic;

using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class DfuNoOpV1Command : IDfuNoOpV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// Zero is looked up as a member of the capabilities set, so that set must contain 0 for
        /// the command to be supported.
        /// </summary>
        public const Int32 CapabilityBitIndex = 0;

        private readonly Boolean _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public Boolean IsSupported { get; }

        public static Byte ServiceId { get; } = 2;
        public static Byte CmdId { get; } = 26;
        public static Byte SubcmdId { get; } = 0;

        public DfuNoOpV1Command(IPiccoloCommandProcessor commandProcessor, ISet<Int32> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// Nul Response.
        /// </summary>
        public System.Threading.Tasks.Task NoOpAsync()
        {
            // An unsupported command throws here, synchronously, before the processor is called.
            var command = CreateCommand();
        
            _logger?.Debug($"Executing DfuNoOpV1()");
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        public IPiccoloCommand<INullResponse> CreateCommand()
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }
            
            _logger?.Debug("Creating DfuNoOpV1()");
            // The null-response command type takes no decoder, so no reply bytes are parsed for
            // this command.
            return new ExtendedPacketizationPiccoloCommandWithNullResponse(
                (PiccoloServiceType) ServiceId,
                ToBytes(),
                _isProgrammingLockRequired
            );
        }

        /// <summary>
        /// Convert this into a byte array for sending
        /// </summary>
        /// <returns>The byte array little representing the packet to be sent over the AID</returns>
        public static IReadOnlyList<Byte> ToBytes()
        {
            // These bytes equal CmdId (26) and SubcmdId (0); the command has no arguments.
            return new List<Byte>()
            {
                26,	0,
            };
        }

        public static void FromBytes(ArraySegment<Byte> bytes, out ArraySegment<Byte> remainingBytes)
        {
            // The reads go straight to the underlying array, so at least two bytes are required;
            // anything after them becomes remainingBytes, or the shared empty array if nothing
            // follows.
            if (bytes.Array[bytes.Offset + 0] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }

            remainingBytes = bytes.Count > 2 ? bytes.Skip(2) : PiccoloProtocolExtensions.EmptyByteArray; ;
        }
    }
}
