/*
 * Builds, sends and parses the RF test request that starts the MFI test, which takes no arguments.
 * StartMfiTestAsync gets its command from CreateCommand. CreateCommand refuses to build unless the
 * capability was present at construction, then wraps the four-byte ToBytes frame with the service
 * id and the programming-lock flag. FromBytes checks the same four bytes, returns nothing parsed
 * and only reports what follows them.
 */
using PRINOZO.Common.Logging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class RfStartMfiTestV2Command
        : IRfStartMfiTestV2Command, IIsSupportedCommand
    {
        public static byte ServiceId { get; } = 0x02;

        public static byte CmdId { get; } = 0x13;

        public static byte SubcmdId { get; } = 0x0d;

        public static RfTestIds TestId { get; } = RfTestIds.MfiTest;

        // Bit mapping
        public const int CapabilityBitIndex = 0x17; // 23

        public bool IsSupported { get; }

        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        // Property required parameter is specified
        private readonly bool _isProgrammingLockRequired = true;

        // Command constructor
        public RfStartMfiTestV2Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;

            // Get the capability for the property
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }
        public Task StartMfiTestAsync()
        {
            // Creating the command first means an unsupported call throws before logging and
            // before the processor sees anything.
            var command = CreateCommand();

            _logger?.Debug("Executing RfStartMfiTestV2()");
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        public IPiccoloCommand<INullResponse> CreateCommand()
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            _logger?.Debug("Creating RfStartMfiTestV2()");
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(), _isProgrammingLockRequired);
        }

        public static IReadOnlyList<byte> ToBytes()
        {
            // These two bytes repeat CmdId and SubcmdId; both places must stay in step.
            var bytes = new List<byte>()
            {
                0x13,
                0x0d
            };

            // The payload is only the test id byte, so the whole frame is 13 0D 01 followed by
            // that id.
            const byte payloadSize = 0x01;
            bytes.Add(payloadSize);
            bytes.AddRange(((int)RfTestIds.MfiTest).ToBigEndianBytes(1));
            return bytes;
        }

        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // The first four bytes are indexed directly without a length check, so the caller must
            // supply at least four.
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            if (bytes.Array[(bytes.Offset + 1)] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }

            // Not compared with the expected size of one; it only decides where the remainder
            // begins.
            var payloadSize = bytes.Array[(bytes.Offset + 2)];

            if (bytes.Array[(bytes.Offset + 3)] != (byte)RfTestIds.MfiTest)
            {
                throw new PiccoloProtocolCommandException("Unexpected testId value");
            }

            // With payloadSize 1 the frame is four bytes, so a six-byte segment returns its last
            // two bytes and a four-byte one returns an empty segment.
            remainingBytes = ((bytes.Count > (payloadSize + 3))) ? bytes.Skip(payloadSize + 3) : PiccoloProtocolExtensions.EmptyByteArray;
        }
    }
}
