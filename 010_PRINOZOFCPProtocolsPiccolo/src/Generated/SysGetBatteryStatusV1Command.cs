/*
 * Queries battery status through a Piccolo system service command, gated by capability 24, and
 * returns the parsed SysGetBatteryStatusV1Response. GetBatteryStatusAsync calls CreateCommand.
 * CreateCommand throws when the command is unsupported; otherwise it wraps the two-byte payload
 * from ToBytes and ResponseDecoder in an ExtendedPacketizationPiccoloCommand for the command
 * processor. Parsing and range checks of the reply live in the response constructor;
 * DecodeResponseFromAid only constructs the response and logs its text form.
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
    internal class SysGetBatteryStatusV1Command : ISysGetBatteryStatusV1Command, IIsSupportedCommand
    {
        public static byte ServiceId { get; } = 0x02;
        public static byte CmdId { get; } = 0x10;
        public static byte SubcmdId { get; } = 0x18;
        public const int CapabilityBitIndex = 24;

        /// <summary>
        /// Never assigned, so the lock flag passed to each command is false.
        /// </summary>
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;
        public bool IsSupported { get; }

        public SysGetBatteryStatusV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        public Task<ISysGetBatteryStatusV1Response> GetBatteryStatusAsync()
        {
            var command = CreateCommand();
            _logger?.Debug($"Executing SysGetBatteryStatusV1()");
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        private ISysGetBatteryStatusV1Response ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }

        public static ISysGetBatteryStatusV1Response DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            // The constructor parses the length-prefixed reply and sets remainingBytes. It throws
            // on a short reply or a level outside 0 to 100, so nothing is logged in those cases.
            var response = new SysGetBatteryStatusV1Response(responseFromAid, out remainingBytes);
            // The response's ToString includes the consumed raw bytes in hex.
            if (logger != null) logger?.Debug($"Decoded {response}");
            return response;
        }

        public IPiccoloCommand<ISysGetBatteryStatusV1Response> CreateCommand()
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            if (_logger != null)
            {
                _logger?.Debug($"Creating SysGetBatteryStatusV1()");
            }

            return new ExtendedPacketizationPiccoloCommand<ISysGetBatteryStatusV1Response>((PiccoloServiceType)ServiceId, ToBytes(), _isProgrammingLockRequired, ResponseDecoder);
        }

        public static IReadOnlyList<byte> ToBytes()
        {
            // The payload is the command and subcommand identifiers only.
            return new List<byte> { CmdId, SubcmdId };
        }

        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // Offsets 0 and 1 are read without a count check, so the segment must hold two bytes.
            // What follows them is returned as remainingBytes.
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
