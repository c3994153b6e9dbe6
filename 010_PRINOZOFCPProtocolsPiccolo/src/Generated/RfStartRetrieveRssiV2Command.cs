/*
 * Builds, sends and parses the argument-less RF test request that starts RSSI retrieval.
 * StartRetrieveRssiAsync relies on CreateCommand, which first enforces the capability flag.
 * CreateCommand then packages the four-byte ToBytes frame with the service id and the
 * programming-lock flag. FromBytes accepts only a frame whose cmd, subcmd and test id bytes match,
 * and hands back whatever follows it.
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
    internal class RfStartRetrieveRssiV2Command
        : IRfStartRetrieveRssiV2Command, IIsSupportedCommand
    {
        public static byte ServiceId { get; } = 0x02;

        public static byte CmdId { get; } = 0x13;

        public static byte SubcmdId { get; } = 0x0d;

        public static RfTestIds TestCommandId { get; } = RfTestIds.StartWirelessRssi;

        // Bit mapping
        public const int CapabilityBitIndex = 0x13; // 19

        public bool IsSupported { get; }

        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        // Property required parameter is specified
        private readonly bool _isProgrammingLockRequired = true;

        // Command constructor
        public RfStartRetrieveRssiV2Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;

            // Get the capability for the property
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }
        public Task StartRetrieveRssiAsync()
        {
            // Construction comes first, so an unsupported call throws before the debug log and
            // before execution.
            var command = CreateCommand();

            _logger?.Debug("Executing RfStartRetrieveRssiV2()");
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        public IPiccoloCommand<INullResponse> CreateCommand()
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            _logger?.Debug("Creating RfStartRetrieveRssiV2()");
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(), _isProgrammingLockRequired);
        }

        public static IReadOnlyList<byte> ToBytes()
        {
            // The literals equal CmdId and SubcmdId and must be kept in agreement with them.
            var bytes = new List<byte>()
            {
                0x13,
                0x0d
            };

            // The single payload byte is the test id, giving the frame 13 0D 01 plus the id.
            const byte payloadSize = 0x01;
            bytes.Add(payloadSize);
            bytes.AddRange(((int)RfTestIds.StartWirelessRssi).ToBigEndianBytes(1));
            return bytes;
        }

        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // Reads indexes 0 through 3 without checking Count, so the caller must supply at least
            // four bytes.
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            if (bytes.Array[(bytes.Offset + 1)] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }

            var payloadSize = bytes.Array[(bytes.Offset + 2)];

            // The test id is what tells this request apart from the others sharing cmd and subcmd.
            if (bytes.Array[(bytes.Offset + 3)] != (byte)RfTestIds.StartWirelessRssi)
            {
                throw new PiccoloProtocolCommandException("Unexpected testCommandId value");
            }

            // For a size of 1 the frame ends at index 4; a longer segment returns its tail from
            // there, an exact one an empty segment.
            remainingBytes = ((bytes.Count > (payloadSize + 3))) ? bytes.Skip(payloadSize + 3) : PiccoloProtocolExtensions.EmptyByteArray;
        }
    }
}
