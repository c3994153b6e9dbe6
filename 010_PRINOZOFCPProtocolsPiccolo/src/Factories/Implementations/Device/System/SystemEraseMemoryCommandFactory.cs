/*
 * Builds a Programming-service command that erases a range of a memory bank; the result carries no
 * data. Only the bank is checked against the provider. The length and address are encoded without
 * further checks.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.System;
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.System
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.EraseMemoryV1 instead.")]
    public class SystemEraseMemoryCommandFactory : DeviceSubCommandFactory, ISystemEraseMemoryCommandFactory
    {
        /// <summary>
        /// Filled by the component framework, so it must be set before CreateCommand runs.
        /// </summary>
        [NeedsDependency]
        private readonly IMemoryBankPropertyProvider _memoryProperties;

        public override byte CommandCode => 0x15;
        public override int CapabilityBitIndex => 0x15;

        /// <summary>
        /// The parameter order is length then address, and the payload uses that same order.
        /// </summary>
        public IPiccoloCommand<INullResponse> CreateCommand(MemoryIdentifier memory, uint length, uint address)
        {
            _memoryProperties.ThrowIfMemoryBankIsNotSupported(memory);

            var lengthBytes = length.ToBigEndianBytes(4);
            var addressBytes = address.ToBigEndianBytes(4);

            // The payload is the bank ID, then a 4-byte length, then a 4-byte address: 9 bytes in
            // all.
            var commandBytes = new List<byte>(9) { _memoryProperties.MemoryBankProperties[memory].ID };
            commandBytes.AddRange(lengthBytes);
            commandBytes.AddRange(addressBytes);

            return new ExtendedPacketizationPiccoloCommandWithNullResponse(PiccoloServiceType.Programming,GetSubCommandBytes(commandBytes), true);
        }
        /// <summary>
        /// The CommandType property is kept here, after the method, unlike in the other factories.
        /// </summary>
        protected override DeviceCommandType CommandType { get; } = DeviceCommandType.System;
    }
}
