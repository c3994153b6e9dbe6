/*
 * Wraps another checksum command and splits work by memory bank. For Bluetooth EEPROM and
 * Bluetooth RAM it reads the bytes with the injected read command and checksums them locally with
 * ChecksumGenerator.Common. Every other bank goes unchanged to the wrapped command. The overhead
 * estimate uses the same split, so the estimate comes from the object that will do the work for
 * that bank.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Parameters.MemoryModel;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    public class BluetoothMemoryReadingChecksumCommand : ICalculateChecksumCommand, ICanEstimateCommandExecutionOverhead
    {
        [NeedsDependency]
        private readonly IReadDataCommand _readDataCommand;

        [SubMembersNeedDependencies]
        private readonly ICalculateChecksumCommand _wrappedChecksumCommand;

        public BluetoothMemoryReadingChecksumCommand(ICalculateChecksumCommand wrappedChecksumCommand)
        {
            _wrappedChecksumCommand = wrappedChecksumCommand;
        }

        public int CalculateChecksum(MemoryIdentifier memoryBank, int wordAddress, int byteCount)
        {
            if (memoryBank == MemoryIdentifier.BluetoothEeprom || memoryBank == MemoryIdentifier.BluetoothRam)
            {
                // The wrapped command is not involved here. The whole range is fetched in one Read
                // call and checksummed on the host, so cost grows with byteCount.
                return ChecksumGenerator.Common.GenerateChecksum(_readDataCommand.Read(memoryBank, wordAddress, byteCount));
            }
            else
            {
                return _wrappedChecksumCommand.CalculateChecksum(memoryBank, wordAddress, byteCount);
            }
        }

        public double GetEstimatedCommandExecutionOverhead(MemoryIdentifier targetMemory, AddressRangeCollection addressRanges)
        {
            if (targetMemory == MemoryIdentifier.BluetoothEeprom || targetMemory == MemoryIdentifier.BluetoothRam)
            {
                // The estimate matches the Read call above, because that read is the device
                // traffic for these banks.
                return _readDataCommand.GetEstimatedCommandExecutionOverhead(targetMemory, addressRanges);
            }
            else
            {
                return _wrappedChecksumCommand.GetEstimatedCommandExecutionOverhead(targetMemory, addressRanges);
            }
        }
    }
}
