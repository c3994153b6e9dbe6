/*
 * Refuses any memory copy to or from the Bluetooth memories, while keeping every other check of
 * the V1 copy formatting strategy it extends. The word size and address width are passed unchanged
 * to the base.
 */
using System;
using System.Globalization;
using PRINOZO.FCP.Protocols.SSI.Wired;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.SSI.Morse.Wired
{
    public class MorseCopyMemoryStructureFormattingStrategy : CopyMemoryStructureFormattingStrategyV1
    {
        public MorseCopyMemoryStructureFormattingStrategy(int copyMemoryStructureWordSize, int addressSizeInBits) : base(copyMemoryStructureWordSize, addressSizeInBits)
        {
        }

        protected override void ValidateArguments(MemoryIdentifier sourceMemory, int sourceAddress, MemoryIdentifier targetMemory, int targetAddress, int length)
        {
            base.ValidateArguments(sourceMemory, sourceAddress, targetMemory, targetAddress, length);

            // This runs only after the base validation has passed, so base argument errors are
            // raised first. A match on either side throws, for example copying from BluetoothRam
            // to any target, or from any source into BluetoothEeprom.
            if (sourceMemory.Equals(MemoryIdentifier.BluetoothEeprom)
                || targetMemory.Equals(MemoryIdentifier.BluetoothEeprom)
                || sourceMemory.Equals(MemoryIdentifier.BluetoothRam)
                || targetMemory.Equals(MemoryIdentifier.BluetoothRam))
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, CopyNotSupportedStringFormat, sourceMemory.Name, targetMemory.Name));
            }
        }
    }
}
