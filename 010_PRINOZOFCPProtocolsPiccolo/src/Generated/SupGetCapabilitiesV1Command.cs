/*
 * Builds and parses the capabilities query, a single byte 0x01 sent to Piccolo service 0x01.
 * GetCapabilitiesAsync asks CreateCommand for the command and hands it to the command processor,
 * whose result is a set of ints. CreateCommand refuses the command unless capability bit 1 was in
 * the set passed to the constructor. FromBytes only validates that leading byte.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using PRINOZO.Common.ComponentFramework;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Logging;
    using PRINOZO.FCP.Protocols.Piccolo.Commands;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;


    internal class SupGetCapabilitiesV1Command : ISupGetCapabilitiesV1Command, IIsSupportedCommand
    {
        public const int CapabilityBitIndex = 1;
        /// <summary>
        /// Never assigned, so it stays false and the command is built with the programming-lock
        /// flag off.
        /// </summary>
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public SupGetCapabilitiesV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // Evaluated once at construction, so IsSupported does not follow later changes to the
            // set.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        public static byte ServiceId { get; } = 0x01;

        public static byte CmdId { get; } = 0x01;  // 1

        public bool IsSupported { get; }

        public Task<ISet<int>> GetCapabilitiesAsync()
        {
            var command = this.CreateCommand();
            _logger?.Debug($"Executing SupGetCapabilitiesV1()");
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        public IPiccoloCommand<ISet<int>> CreateCommand()
        {
            if (!this.IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            _logger?.Debug($"Creating SupGetCapabilitiesV1()");

            return new ExtendedPacketizationPiccoloCommandReturningSetOfInts((PiccoloServiceType)ServiceId, ToBytes(), _isProgrammingLockRequired);
        }

        public static IReadOnlyList<byte> ToBytes()
        {
            var bytes = new List<byte>
         {
            // cmdId
            0x01,

            };


            return bytes;
        }

        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // cmdId
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            // Consumes just the cmdId byte. A one-byte segment leaves an empty remainder, while 01
            // AA leaves a segment holding AA.
            remainingBytes = bytes.Count > 1 ? bytes.Skip(1) : PiccoloProtocolExtensions.EmptyByteArray;
        }
    }
}
