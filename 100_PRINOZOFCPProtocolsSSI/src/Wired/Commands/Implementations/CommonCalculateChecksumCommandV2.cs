/*
 * Extends the V1 checksum command with a bank check. Bluetooth RAM and SURF register banks are
 * refused with an ArgumentException naming the bank, before any device traffic. Every other bank
 * goes through the V1 segmented calculation unchanged.
 */
using System;
using System.Globalization;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.Common.Parameters.MemoryModel;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    public class CommonCalculateChecksumCommandV2 : CommonCalculateChecksumCommandV1
    {
        public CommonCalculateChecksumCommandV2(ISlaveCommandFormattingStrategy slaveCommandFormattingStrategy) : base(slaveCommandFormattingStrategy)
        {
        }

        public override int CalculateChecksum(MemoryIdentifier memoryBank, int wordAddress, int byteCount)
        {
            if (memoryBank.Equals(MemoryIdentifier.BluetoothRam) || memoryBank.Equals(MemoryIdentifier.SurfRegisters))
                throw new ArgumentException(
                    String.Format(
                        CultureInfo.InvariantCulture,
                        "Calculate checksum is not allowed for {0} target memory.", memoryBank.Name),
                    nameof(memoryBank));

            // Alignment and byteCount checks still happen in the base method after this bank
            // check.
            return base.CalculateChecksum(memoryBank, wordAddress, byteCount);
        }
    }
}
