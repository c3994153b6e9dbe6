/*
 * Builds, sends and parses the RF test request that starts a low-energy advertisement override
 * test with one 32-bit interval argument. StartLeAdvertisementOverrideTestAsync gets its command
 * from CreateCommand, which checks the capability flag and the interval range and then wraps the
 * ToBytes frame for the command processor. The frame is cmd id, subcmd id, payload size and test
 * id, followed by the interval big-endian. FromBytes reads the same layout back and returns the
 * interval, handing any trailing bytes to the caller.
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
    internal class RfStartLeAdvertisementOverrideTestV1Command
        : IRfStartLeAdvertisementOverrideTestV1Command, IIsSupportedCommand
    {
        public static byte ServiceId { get; } = 0x02;

        public static byte CmdId { get; } = 0x13;

        public static byte SubcmdId { get; } = 0x0d;

        public static RfTestIds TestCommandId { get; } = RfTestIds.StartLeAdvertisementOverrideTest;

        // Bit mapping
        public const int CapabilityBitIndex = 0x30; // 48

        public bool IsSupported { get; }

        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        // Property required parameter is specified
        private readonly bool _isProgrammingLockRequired = true;

        // Command constructor
        public RfStartLeAdvertisementOverrideTestV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;

            // Get the capability for the property
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }
        public Task StartLeAdvertisementOverrideTestAsync(uint advInterval)
        {
            // Building the command before logging or sending means an unsupported or out-of-range
            // call throws synchronously and nothing reaches the processor.
            var command = CreateCommand(advInterval);

            _logger?.Debug($"Executing RfStartLeAdvertisementOverrideTestV1(advInterval: {advInterval})");
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        public IPiccoloCommand<INullResponse> CreateCommand(uint advInterval)
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            // Checked after support, so an unsupported command reports that first; the bounds are
            // 0x4E20 (20000) and 0x138800 (1280000).
            advInterval.ThrowIfOutOfBounds(nameof(advInterval), 0x00004e20u, 0x00138800u);

            _logger?.Debug($"Creating RfStartLeAdvertisementOverrideTestV1(advInterval: {advInterval})");
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(advInterval), _isProgrammingLockRequired);
        }

        public static IReadOnlyList<byte> ToBytes(uint advInterval)
        {
            // The two leading bytes repeat CmdId and SubcmdId and must change together with them.
            var bytes = new List<byte>()
            {
                0x13,
                0x0d
            };

            // Five bytes follow the size byte: the test id and four interval bytes; for example,
            // 20000 gives 13 0D 05, then the test id, then 00 00 4E 20.
            const byte payloadSize = 0x05;
            bytes.Add(payloadSize);
            bytes.AddRange(((int)RfTestIds.StartLeAdvertisementOverrideTest).ToBigEndianBytes(1));
            bytes.AddRange(advInterval.ToBigEndianBytes(4));
            return bytes;
        }

        public static uint FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // The first four bytes are read without a length check, so callers must pass at least
            // four.
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            if (bytes.Array[(bytes.Offset + 1)] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }

            var payloadSize = bytes.Array[(bytes.Offset + 2)];

            if (bytes.Array[(bytes.Offset + 3)] != (byte)RfTestIds.StartLeAdvertisementOverrideTest)
            {
                throw new PiccoloProtocolCommandException("Unexpected testCommandId value");
            }

            // A segment shorter than eight bytes yields an interval of 0 instead of reading past
            // the header.
            var advInterval = (bytes.Count >= (8)) ? bytes.GetUInt32(4, true) : (uint)0;

            // The frame is three header bytes plus payloadSize, eight here; anything beyond that
            // is returned for the next message, otherwise an empty segment.
            remainingBytes = ((bytes.Count > (payloadSize + 3))) ? bytes.Skip(payloadSize + 3) : PiccoloProtocolExtensions.EmptyByteArray;
            return advInterval;
        }
    }
}
