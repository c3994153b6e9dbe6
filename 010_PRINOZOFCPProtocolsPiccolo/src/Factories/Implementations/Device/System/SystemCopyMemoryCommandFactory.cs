/*
 * Builds a Programming-service command that copies a range from one memory bank to another. Before
 * encoding, CreateCommand checks that the provider supports both banks and that the length is at
 * least one. It then checks that IsCopyAllowed permits this source and target pair. The result
 * carries no data, so no decoder is supplied.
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
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.CopyMemoryV1 instead.")]
    public class SystemCopyMemoryCommandFactory : DeviceSubCommandFactory, ISystemCopyMemoryCommandFactory
    {
        /// <summary>
        /// Filled by the component framework, so it must be set before CreateCommand runs.
        /// </summary>
        [NeedsDependency]
        private readonly IMemoryBankPropertyProvider _memoryProperties;

        public IPiccoloCommand<INullResponse> CreateCommand(MemoryIdentifier source, MemoryIdentifier target, uint sourceAddress, uint targetAddress, uint length)
        {
            _memoryProperties.ThrowIfMemoryBankIsNotSupported(source);
            _memoryProperties.ThrowIfMemoryBankIsNotSupported(target);

            length.ThrowIfLessThan(nameof(length), 1);

            // Runs after the support checks, so an unsupported bank is reported first, as
            // unsupported rather than as a forbidden pair.
            if (!IsCopyAllowed(source, target))
            {
                throw new InvalidOperationException(FormattableString.Invariant($"Cannot copy from '{source}' memory to '{target}' memory."));
            }

            var lengthBytes = length.ToBigEndianBytes(4);
            var sourceAddressBytes = sourceAddress.ToBigEndianBytes(4);
            var targetAddressBytes = targetAddress.ToBigEndianBytes(4);

            // The payload is the source ID, target ID, length, source address, then target
            // address: 2 + 3 × 4 = 14 bytes.
            var commandBytes = new List<byte>(14) { _memoryProperties.MemoryBankProperties[source].ID, _memoryProperties.MemoryBankProperties[target].ID };
            commandBytes.AddRange(lengthBytes);
            commandBytes.AddRange(sourceAddressBytes);
            commandBytes.AddRange(targetAddressBytes);

            return new ExtendedPacketizationPiccoloCommandWithNullResponse(PiccoloServiceType.Programming, GetSubCommandBytes(commandBytes), true);
        }

        /// <summary>
        /// Compares by reference, so only the static MemoryIdentifier instances match. An equal but
        /// separate instance falls through to false.
        /// </summary>
        private static bool IsCopyAllowed(MemoryIdentifier source, MemoryIdentifier target)
        {
            // Flash and EEPROM as a source can copy to either of themselves, to BLE NVM or to NFMI
            // non-volatile memory.
            if (ReferenceEquals(source, MemoryIdentifier.EzairoFlash))
            {
                return ReferenceEquals(target, MemoryIdentifier.EzairoEeprom) ||
                       ReferenceEquals(target, MemoryIdentifier.EzairoFlash) ||
                       ReferenceEquals(target, MemoryIdentifier.BluetoothLowEnergyNvm) ||
                       ReferenceEquals(target, MemoryIdentifier.NfmiRadioNonVolatile);
            }

            if (ReferenceEquals(source, MemoryIdentifier.EzairoEeprom))
            {
                return ReferenceEquals(target, MemoryIdentifier.EzairoEeprom) ||
                       ReferenceEquals(target, MemoryIdentifier.EzairoFlash) ||
                       ReferenceEquals(target, MemoryIdentifier.BluetoothLowEnergyNvm) ||
                       ReferenceEquals(target, MemoryIdentifier.NfmiRadioNonVolatile);
            }

            // BLE NVM can copy only into EEPROM or flash.
            if (ReferenceEquals(source, MemoryIdentifier.BluetoothLowEnergyNvm))
            {
                return ReferenceEquals(target, MemoryIdentifier.EzairoEeprom) ||
                       ReferenceEquals(target, MemoryIdentifier.EzairoFlash);
            }

            // NFMI non-volatile memory can also copy only into EEPROM or flash. Any source not
            // listed gives false.
            return ReferenceEquals(source, MemoryIdentifier.NfmiRadioNonVolatile) &&
                   (ReferenceEquals(target, MemoryIdentifier.EzairoEeprom) ||
                    ReferenceEquals(target, MemoryIdentifier.EzairoFlash));
        }

        public override byte CommandCode { get; } = 0x13;
        public override int CapabilityBitIndex { get; } = 0x13;
        protected override DeviceCommandType CommandType { get; } = DeviceCommandType.System;
    }
}
