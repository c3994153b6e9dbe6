/*
 * Builds and parses a capabilities query for service 3, sent to Piccolo service 0x01 as the two
 * bytes 05 03. It uses the same cmdId 0x05 and capability bit 5 as
 * SupGetServiceCapabilitiesV1Command, with the service byte fixed instead of passed in.
 * GetRtsCapabilitiesAsync takes the command from CreateCommand, which is refused when capability
 * bit 5 is absent, and runs it on the command processor, whose result is a set of ints.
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


    internal class SupGetRtsCapabilitiesV1Command : ISupGetRtsCapabilitiesV1Command, IIsSupportedCommand
    {
        public const int CapabilityBitIndex = 5;
        /// <summary>
        /// Never assigned, so it stays false and the command is built with the programming-lock
        /// flag off.
        /// </summary>
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public SupGetRtsCapabilitiesV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        public static byte ServiceId { get; } = 0x01;

        public static byte CmdId { get; } = 0x05;  // 5

        public bool IsSupported { get; }

        public Task<ISet<int>> GetRtsCapabilitiesAsync()
        {
            var command = this.CreateCommand();
            _logger?.Debug($"Executing SupGetRtsCapabilitiesV1()");
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        public IPiccoloCommand<ISet<int>> CreateCommand()
        {
            if (!this.IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            _logger?.Debug($"Creating SupGetRtsCapabilitiesV1()");

            return new ExtendedPacketizationPiccoloCommandReturningSetOfInts((PiccoloServiceType)ServiceId, ToBytes(), _isProgrammingLockRequired);
        }

        public static IReadOnlyList<byte> ToBytes()
        {
            var bytes = new List<byte>
         {
            // cmdId
            0x05,

            // serviceId
            };

            // The service byte is always 3, and FromBytes rejects any other value in that
            // position.
            bytes.AddRange(3.ToBigEndianBytes(1));


            return bytes;
        }

        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // cmdId
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }
            // serviceId
            if (bytes.Array[bytes.Offset + 1] != 3)
            {
                throw new PiccoloProtocolCommandException("Unexpected serviceId value");
            }

            // Both header bytes are read without checking Count, so at least two are required. 05
            // 03 alone leaves an empty remainder.
            remainingBytes = bytes.Count > 2 ? bytes.Skip(2) : PiccoloProtocolExtensions.EmptyByteArray;
        }
    }
}
