/*
 * Builds a Programming-service command that asks the device to check a range of one memory bank
 * and decodes a 16-bit result. CreateCommand checks the bank and length, packs the payload and
 * wraps it with the inherited GetSubCommandBytes. It passes DecodeResponse along as the parser for
 * the reply.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.System
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.CheckMemoryV1 instead.")]
    public class SystemCheckMemoryCommandFactory : DeviceSubCommandFactory, ISystemCheckMemoryCommandFactory
    {
        /// <summary>
        /// Filled by the component framework rather than a constructor, so it must be injected
        /// before CreateCommand runs.
        /// </summary>
        [NeedsDependency]
        private readonly IMemoryBankPropertyProvider _memoryProperties;

        public IPiccoloCommand<ushort> CreateCommand(MemoryIdentifier memory, uint address, uint length)
        {
            _memoryProperties.ThrowIfMemoryBankIsNotSupported(memory);

            // A zero length is rejected here, so the device never gets an empty range.
            length.ThrowIfLessThan(nameof(length), 1);

            // Both values are always four bytes, e.g. length 256 gives 00 00 01 00.
            var lengthBytes = length.ToBigEndianBytes(4);
            var addressBytes = address.ToBigEndianBytes(4);

            // The payload is the bank ID, then length, then address: 1 + 4 + 4 = 9 bytes, which
            // matches the list capacity.
            var commandBytes = new List<byte>(9) { _memoryProperties.MemoryBankProperties[memory].ID };
            commandBytes.AddRange(lengthBytes);
            commandBytes.AddRange(addressBytes);

            return new ExtendedPacketizationPiccoloCommand<ushort>(PiccoloServiceType.Programming,GetSubCommandBytes(commandBytes), true, DecodeResponse);
        }

        private ushort DecodeResponse(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            var aidResponses = responseFromAid;
            // At least two bytes are needed for the 16-bit result; a shorter reply throws with its
            // bytes in hex.
            if (aidResponses.Count < 2)
            {
                var message = "Aid returned result of incorrect length: " + aidResponses.ToHexString(" ");
                throw new InvalidOperationException(message);
            }

            // Bytes after the first two are handed back as remaining, for whatever parses next.
            remainingBytes = aidResponses.Skip(2);

            return (ushort)aidResponses.GetShort(0, true);
        }

        /// <summary>
        /// The command code and capability bit index share the same value.
        /// </summary>
        public override byte CommandCode { get; } = 0x12;
        public override int CapabilityBitIndex { get; } = 0x12;
        protected override DeviceCommandType CommandType { get; } = DeviceCommandType.System;
    }
}
