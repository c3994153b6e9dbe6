/*
 * Builds, sends and parses the generic RF start-test request, where the caller picks any test id
 * and supplies the raw parameter bytes. StartTestAsync builds through CreateCommand. CreateCommand
 * checks the capability and that parameters is not null, then wraps the ToBytes frame. The frame's
 * size byte counts the test id plus the parameters. FromBytes recovers the size, test id and
 * parameter bytes from that layout and hands back whatever follows the frame.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class RfStartTestV2Command
        : IRfStartTestV2Command, IIsSupportedCommand
    {
        public static byte ServiceId { get; } = 0x02;

        public static byte CmdId { get; } = 0x13;

        public static byte SubcmdId { get; } = 0x0d;

        // Bit mapping
        public const int CapabilityBitIndex = 0x11; // 17

        public bool IsSupported { get; }

        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        // Property required parameter is specified
        private readonly bool _isProgrammingLockRequired = true;

        // Command constructor
        public RfStartTestV2Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;

            // Get the capability for the property
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }
        public Task StartTestAsync(RfTestIds testId, IReadOnlyList<byte> parameters)
        {
            // The log line below formats parameters, so building first ensures a null list throws
            // from CreateCommand's check.
            var command = CreateCommand(testId,  parameters);

            _logger?.Debug($"Executing RfStartTestV2(testId: RfTestIds.{testId}, parameters: {parameters.ToHexString(" ")})");
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        public IPiccoloCommand<INullResponse> CreateCommand(RfTestIds testId, IReadOnlyList<byte> parameters)
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            // Runs after the support check, so an unsupported command reports that instead of a
            // null argument.
            parameters.ThrowIfNull(nameof(parameters));

            _logger?.Debug($"Creating RfStartTestV2(testId: RfTestIds.{testId}, parameters: {parameters.ToHexString(" ")})");
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(testId, parameters), _isProgrammingLockRequired);
        }

        public static IReadOnlyList<byte> ToBytes(RfTestIds testId, IReadOnlyList<byte> parameters)
        {
            var bytes = new List<byte>()
            {
                0x13,
                0x0d
            };

            // The size covers the test id byte plus the parameters; the byte cast wraps, so 255
            // parameters give 0.
            var payloadSize = (byte)(parameters.Count + 1);
            bytes.Add(payloadSize);
            bytes.AddRange(((int)testId).ToBigEndianBytes(1));
            // Parameters are copied as given, with no length or content check beyond null; for
            // example, bytes AA BB produce 13 0D 03, the test id, AA, BB.
            bytes.AddRange(parameters);
            return bytes;
        }

        public static (byte payloadSize, RfTestIds testId, IReadOnlyList<byte> parameters) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // Only the first three bytes are read unconditionally; the test id and parameters
            // below depend on Count.
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            if (bytes.Array[(bytes.Offset + 1)] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }

            var payloadSize = bytes.Array[(bytes.Offset + 2)];
            // A segment of only three bytes yields test id 0.
            var testId = (RfTestIds)((bytes.Count >= (4)) ? bytes.Array[(bytes.Offset + 3)] : 0);
            // Parameters are the bytes after the four-byte header, limited to payloadSize minus
            // the test id byte; fewer may be returned if the segment is short.
            var parameters = (bytes.Count < (4)) ? Array.Empty<byte>() : bytes.Skip(4).Take(payloadSize - 1).ToArray();

            // The frame ends after the three header bytes plus payloadSize; bytes beyond that are
            // returned for further parsing.
            remainingBytes = ((bytes.Count > (payloadSize + 3))) ? bytes.Skip(payloadSize + 3) : PiccoloProtocolExtensions.EmptyByteArray;
            return (payloadSize, testId, parameters);
        }
    }
}
