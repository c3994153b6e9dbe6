/*
 * Builds, sends and parses the RF test request that starts retrieving connection RSSI values; it
 * carries no arguments beyond its test id. The async method obtains its command from
 * CreateCommand, which throws unless the capability was reported at construction. Otherwise it
 * wraps the ToBytes frame with the service id and the programming-lock flag for the command
 * processor. FromBytes validates the cmd, subcmd and test id bytes of an incoming frame and
 * returns the bytes that follow it.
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
    internal class RfStartRetrieveConnectionRssiValuesV1Command
        : IRfStartRetrieveConnectionRssiValuesV1Command, IIsSupportedCommand
    {
        public static byte ServiceId { get; } = 0x02;

        public static byte CmdId { get; } = 0x13;

        public static byte SubcmdId { get; } = 0x0d;

        public static RfTestIds TestCommandId { get; } = RfTestIds.StartWirelessConnectionRssiValues;

        // Bit mapping
        public const int CapabilityBitIndex = 0x1d; // 29

        public bool IsSupported { get; }

        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        // Property required parameter is specified
        private readonly bool _isProgrammingLockRequired = true;

        // Command constructor
        public RfStartRetrieveConnectionRssiValuesV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;

            // Get the capability for the property
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }
        public Task StartRetrieveConnectionRssiValuesAsync()
        {
            // Built before logging, so a missing capability surfaces as an exception from this
            // call without any log entry or processor call.
            var command = CreateCommand();

            _logger?.Debug("Executing RfStartRetrieveConnectionRssiValuesV1()");
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        public IPiccoloCommand<INullResponse> CreateCommand()
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            _logger?.Debug("Creating RfStartRetrieveConnectionRssiValuesV1()");
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(), _isProgrammingLockRequired);
        }

        public static IReadOnlyList<byte> ToBytes()
        {
            // Same leading bytes as CmdId and SubcmdId; a change to one must be mirrored in the
            // other.
            var bytes = new List<byte>()
            {
                0x13,
                0x0d
            };

            // One payload byte, the test id, so the frame is 13 0D 01 and that id, four bytes in
            // all.
            const byte payloadSize = 0x01;
            bytes.Add(payloadSize);
            bytes.AddRange(((int)RfTestIds.StartWirelessConnectionRssiValues).ToBigEndianBytes(1));
            return bytes;
        }

        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // The first four bytes are indexed without a length check, so at least four must be
            // supplied.
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            if (bytes.Array[(bytes.Offset + 1)] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }

            // Used only to locate the end of the frame; it is not checked against 1.
            var payloadSize = bytes.Array[(bytes.Offset + 2)];

            // Separates this request from the other tests that share cmd 0x13 and subcmd 0x0D.
            if (bytes.Array[(bytes.Offset + 3)] != (byte)RfTestIds.StartWirelessConnectionRssiValues)
            {
                throw new PiccoloProtocolCommandException("Unexpected testCommandId value");
            }

            // The end of the frame is payloadSize plus the three header bytes; bytes past that are
            // returned, otherwise an empty segment.
            remainingBytes = ((bytes.Count > (payloadSize + 3))) ? bytes.Skip(payloadSize + 3) : PiccoloProtocolExtensions.EmptyByteArray;
        }
    }
}
