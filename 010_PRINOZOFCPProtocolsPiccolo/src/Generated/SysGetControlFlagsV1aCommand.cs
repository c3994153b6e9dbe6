/*
 * Reads the device's control flags through a Piccolo system service command, gated by capability
 * 37, and returns a SysGetControlFlagsV1aResponse. GetControlFlagsAsync calls CreateCommand.
 * CreateCommand throws when the command is unsupported; otherwise it wraps the two-byte payload
 * from ToBytes and ResponseDecoder in an ExtendedPacketizationPiccoloCommand for the command
 * processor. ResponseDecoder forwards to the static DecodeResponseFromAid with this instance's
 * logger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class SysGetControlFlagsV1aCommand : ISysGetControlFlagsV1aCommand, IIsSupportedCommand
    {
        public static byte ServiceId { get; } = 0x02;
        public static byte CmdId { get; } = 0x10;
        public static byte SubcmdId { get; } = 0x03;
        /// <summary>
        /// Checked against the capability set once, in the constructor; IsSupported has no setter
        /// and does not change afterwards.
        /// </summary>
        public const int CapabilityBitIndex = 37;

        /// <summary>
        /// Left at false, so every command this class builds has a false lock flag.
        /// </summary>
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;
        public bool IsSupported { get; }

        public SysGetControlFlagsV1aCommand(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        public Task<ISysGetControlFlagsV1aResponse> GetControlFlagsAsync()
        {
            var command = CreateCommand();
            _logger?.Debug($"Executing SysGetControlFlagsV1a()");
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        private ISysGetControlFlagsV1aResponse ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }

        public static ISysGetControlFlagsV1aResponse DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            // The response constructor requires a length byte that is backed by data. It reads the
            // NVM update and health-check flags from bits 0 and 1 of the next byte, and the
            // low-battery threshold flag from bit 0 of the byte after. Any of these bytes missing
            // from the reply reads as false.
            var response = new SysGetControlFlagsV1aResponse(responseFromAid, out remainingBytes);
            if (logger != null) logger?.Debug($"Decoded {response}");
            return response;
        }

        public IPiccoloCommand<ISysGetControlFlagsV1aResponse> CreateCommand()
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            if (_logger != null)
            {
                _logger?.Debug($"Creating SysGetControlFlagsV1a()");
            }

            // ResponseDecoder is passed instead of the static method so that decoding logs through
            // this instance's logger.
            return new ExtendedPacketizationPiccoloCommand<ISysGetControlFlagsV1aResponse>((PiccoloServiceType)ServiceId, ToBytes(), _isProgrammingLockRequired, ResponseDecoder);
        }

        public static IReadOnlyList<byte> ToBytes()
        {
            return new List<byte> { CmdId, SubcmdId };
        }

        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }
            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }
            remainingBytes = bytes.Count > 2 ? bytes.Skip(2) : PiccoloProtocolExtensions.EmptyByteArray;
        }
    }
}
