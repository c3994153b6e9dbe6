/*
 * Builds the 11-byte payload of a firmware-upgrade command that asks the device to checksum a
 * block of non-volatile memory, and wraps it in a Piccolo command whose reply decodes as a uint.
 * An optional set of known memory target IDs, given at construction, limits which memory space IDs
 * CreateCommand accepts. Without that set, any ID from 0 to 255 passes. The byte count and the
 * start address must both be multiples of 16.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.DeviceFirmwareUpgrade;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.DeviceFirmwareUpgrade
{
    /// <summary>
    ///     Gets NV memory sector hash.
    /// </summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.DeviceFirmwareUpdate.HashNvmBlockV1 instead.")]
    public class DeviceFirmwareUpgradeGetNonvolatileMemoryBlockChecksumCommandFactory : DeviceSubCommandFactory,
        IDeviceFirmwareUpgradeGetNonvolatileMemoryBlockChecksumCommandFactory
    {
        /// <summary>
        /// Null when no ID list was given, which turns the known-ID check off.
        /// </summary>
        private readonly HashSet<int> _knownMemoryTargetIds;

        /// <inheritdoc />
        public override byte CommandCode => 0x0A;

        /// <inheritdoc />
        public override int CapabilityBitIndex => AddressRange.GetBitCount(1, 3);

        /// <inheritdoc />
        protected override DeviceCommandType CommandType => DeviceCommandType.DeviceFirmwareUpgrade;

        public DeviceFirmwareUpgradeGetNonvolatileMemoryBlockChecksumCommandFactory(
            IReadOnlyCollection<int> knownMemoryTargetIds = null)
        {
            // A null argument leaves the field null rather than empty, whereas an empty list would
            // make every ID fail the check.
            _knownMemoryTargetIds = knownMemoryTargetIds?.ToHashSet();
        }

        /// <inheritdoc />
        public IPiccoloCommand<uint> CreateCommand(
            int memorySpaceIdentifier,
            uint countOfBytesToChecksum,
            uint startAddressInTargetMemorySpace)
        {
            // Layout: index 0 is the command type, 1 the command code and 2 the memory space ID.
            // Indexes 3 to 6 hold the byte count and 7 to 10 the start address, both big-endian.
            const long commandLengthExceptingData = 11;
            const int countOfChecksumBytesLength = 4;
            const int byteOffsetOfStartAddressInBuffer = 7;
            const int countOfStartAddressBytes = 4;
            const int multipleConstraint = 16;

            // This rejects zero; combined with the multiple-of-16 rule below, the smallest count
            // that passes is 16.
            countOfBytesToChecksum.ThrowIfLessThan(nameof(countOfBytesToChecksum), 1);
            // Keeps the ID within one byte so the cast at index 2 loses nothing.
            memorySpaceIdentifier.ThrowIfOutOfBounds(nameof(memorySpaceIdentifier), 0, 255);

            // With a null set the expression yields null rather than false, so no exception is
            // thrown when no IDs were configured.
            if (_knownMemoryTargetIds?.Contains(memorySpaceIdentifier) == false)
            {
                throw new ArgumentOutOfRangeException($"Undefined memory target ID {memorySpaceIdentifier}.");
            }

            if (countOfBytesToChecksum % multipleConstraint != 0)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(countOfBytesToChecksum),
                    $"The value of {nameof(countOfBytesToChecksum)} was not a multiple of 16.");
            }

            if (startAddressInTargetMemorySpace % multipleConstraint != 0)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(startAddressInTargetMemorySpace),
                    $"The value of {nameof(startAddressInTargetMemorySpace)} was not a multiple of 16.");
            }

            var commandBytes = new byte[commandLengthExceptingData];
            commandBytes[0] = (byte)CommandType;
            commandBytes[1] = CommandCode;
            commandBytes[2] = (byte)memorySpaceIdentifier;

            // The count goes just before the start address, at index 7 minus 4 = 3; for 0x100,
            // indexes 3 to 6 receive 00 00 01 00.
            Array.Copy(
                countOfBytesToChecksum.ToBigEndianBytes(countOfChecksumBytesLength),
                0,
                commandBytes,
                byteOffsetOfStartAddressInBuffer - countOfStartAddressBytes,
                countOfStartAddressBytes);

            // For a start address of 0x2000, indexes 7 to 10 receive 00 00 20 00.
            Array.Copy(
                startAddressInTargetMemorySpace.ToBigEndianBytes(countOfStartAddressBytes),
                0,
                commandBytes,
                byteOffsetOfStartAddressInBuffer,
                countOfStartAddressBytes);

            return new ExtendedPacketizationPiccoloCommandReturningUint(
                PiccoloServiceType.Programming,
                commandBytes);
        }
    }
}
