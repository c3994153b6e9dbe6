/*
 * Fetches the device's capability set through a Piccolo system service command whose payload is
 * only its two identifier bytes. GetCapabilitiesAsync calls CreateCommand, which throws unless
 * capability 1 was in the set given to the constructor. It then hands an
 * ExtendedPacketizationPiccoloCommandReturningSetOfInts to the command processor. The resulting
 * ISet<int> has the same type as the capabilities parameter that the command constructors here
 * take.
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
    internal class SysGetCapabilitiesV1Command : ISysGetCapabilitiesV1Command, IIsSupportedCommand
    {
        public static byte ServiceId { get; } = 0x02;
        public static byte CmdId { get; } = 0x10;
        public static byte SubcmdId { get; } = 0x01;
        /// <summary>
        /// This command is itself gated, so the set passed in must already contain 1 for
        /// capabilities to be requested.
        /// </summary>
        public const int CapabilityBitIndex = 1;

        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;
        public bool IsSupported { get; }

        public SysGetCapabilitiesV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        public Task<ISet<int>> GetCapabilitiesAsync()
        {
            var command = CreateCommand();
            _logger?.Debug($"Executing SysGetCapabilitiesV1()");
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        public IPiccoloCommand<ISet<int>> CreateCommand()
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            if (_logger != null)
            {
                _logger?.Debug($"Creating SysGetCapabilitiesV1()");
            }

            // No decoder is passed; turning the reply into an ISet<int> is left to
            // ExtendedPacketizationPiccoloCommandReturningSetOfInts.
            return new ExtendedPacketizationPiccoloCommandReturningSetOfInts((PiccoloServiceType)ServiceId, ToBytes(), _isProgrammingLockRequired);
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
            // Returns the bytes after CmdId and SubcmdId, or the shared empty array when there are
            // none.
            remainingBytes = bytes.Count > 2 ? bytes.Skip(2) : PiccoloProtocolExtensions.EmptyByteArray;
        }
    }
}
