/*
 * Builds and parses the per-service capabilities query: cmdId 0x05 followed by one service id
 * byte, sent to Piccolo service 0x01. GetServiceCapabilitiesAsync takes the command from
 * CreateCommand, which requires capability bit 5, and runs it on the command processor, whose
 * result is a set of ints. FromBytes reverses ToBytes and returns the service id from the second
 * byte.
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


    internal class SupGetServiceCapabilitiesV1Command : ISupGetServiceCapabilitiesV1Command, IIsSupportedCommand
    {
        public const int CapabilityBitIndex = 5;
        private readonly bool _isProgrammingLockRequired;
        /// <summary>
        /// Never assigned, so it stays false and the command is built with the programming-lock
        /// flag off.
        /// </summary>
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public SupGetServiceCapabilitiesV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        public static byte ServiceId { get; } = 0x01;

        public static byte CmdId { get; } = 0x05;  // 5

        public bool IsSupported { get; }

        public Task<ISet<int>> GetServiceCapabilitiesAsync(QueryableServiceIds serviceId)
        {
            var command = this.CreateCommand(serviceId);
            _logger?.Debug($"Executing SupGetServiceCapabilitiesV1(serviceId: QueryableServiceIds.{serviceId})");
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        public IPiccoloCommand<ISet<int>> CreateCommand(QueryableServiceIds serviceId)
        {
            if (!this.IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            _logger?.Debug($"Creating SupGetServiceCapabilitiesV1(serviceId: QueryableServiceIds.{serviceId})");

            // The service id is not range-checked here, so any QueryableServiceIds value is
            // written into the payload.
            return new ExtendedPacketizationPiccoloCommandReturningSetOfInts((PiccoloServiceType)ServiceId, ToBytes(serviceId), _isProgrammingLockRequired);
        }

        public static IReadOnlyList<byte> ToBytes(QueryableServiceIds serviceId)
        {
            var bytes = new List<byte>
         {
            // cmdId
            0x05,

            // serviceId
            };

            // The enum value goes out as a single byte, so it is expected to fit in 0..255. A
            // value of 3 gives the request 05 03, the same bytes SupGetRtsCapabilitiesV1Command
            // sends.
            bytes.AddRange(((int)serviceId).ToBigEndianBytes(1));


            return bytes;
        }

        public static QueryableServiceIds FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // cmdId
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            // serviceId
            var serviceId = bytes.Array[bytes.Offset + 1];

            remainingBytes = bytes.Count > 2 ? bytes.Skip(2) : PiccoloProtocolExtensions.EmptyByteArray;

            // The cast does not check that the byte names a defined QueryableServiceIds member, so
            // unknown ids come back as plain numeric enum values.
            return (QueryableServiceIds)serviceId;
        }
    }
}
