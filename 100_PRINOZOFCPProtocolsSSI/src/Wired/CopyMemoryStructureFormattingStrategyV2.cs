/*
 * A formatter variant with three-byte words and an 18-bit address range. It drops the zero padding
 * before each bank ID, so every structure is 3+3+3+1+1 = 11 bytes. It also refuses any copy that
 * touches surf registers, Bluetooth EEPROM or RAM, or DSP CM3 RAM. Argument checks are inherited.
 * Because the base validation calls IsCopySupported virtually, the extra bank rule is enforced
 * during validation too.
 */
using System;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.MemoryModel;

namespace PRINOZO.FCP.Protocols.SSI.Wired
{
    public class CopyMemoryStructureFormattingStrategyV2 : CopyMemoryStructureFormattingStrategyV1
    {
        /// <summary>
        /// Protected and not read-only, so a subclass can change which banks are refused.
        /// </summary>
        protected MemoryIdentifier[] InvalidMemories = new[]
        {
            MemoryIdentifier.SurfRegisters,
            MemoryIdentifier.BluetoothEeprom,
            MemoryIdentifier.BluetoothRam,
            MemoryIdentifier.DspCm3Ram
        };

        public CopyMemoryStructureFormattingStrategyV2()
            : base(3, 18)
        {
        }

        public override byte[] CreateCopyMemoryStructure(MemoryIdentifier sourceMemory, int sourceAddress,
            MemoryIdentifier targetMemory, int targetAddress, int length)
        {
            ValidateArguments(sourceMemory, sourceAddress, targetMemory, targetAddress, length);

            // Same field order as the base layout, but each bank ID takes a single byte with no
            // leading zeros.
            var byteLength = length.ToBigEndianBytes(wordSize: CopyMemoryStructureWordSize);
            var byteSourceAddress = sourceAddress.ToBigEndianBytes(wordSize: CopyMemoryStructureWordSize);
            var byteTargetAddress = targetAddress.ToBigEndianBytes(wordSize: CopyMemoryStructureWordSize);
            return byteLength.Concat(byteSourceAddress)
                .Concat(byteTargetAddress)
                .Concat(new[] { BankInfo.MemoryBankProperties[sourceMemory].ID })
                .Concat(new[] { BankInfo.MemoryBankProperties[targetMemory].ID })
                .ToArray();
        }

        protected override void ValidateArguments(MemoryIdentifier sourceMemory, int sourceAddress,
            MemoryIdentifier targetMemory, int targetAddress, int length)
        {
            base.ValidateArguments(sourceMemory, sourceAddress, targetMemory, targetAddress, length);
        }

        public override bool IsCopySupported(MemoryIdentifier sourceMemoryBank, MemoryIdentifier targetMemoryBank)
        {
            var memories = new[] { sourceMemoryBank, targetMemoryBank };
            // Both rules must pass. Yram to BluetoothRam fails on the list here, Eeprom to Eeprom
            // fails in the base check, and Eeprom to Yram passes both.
            return !InvalidMemories.Any(m => memories.Contains(m)) && base.IsCopySupported(sourceMemoryBank, targetMemoryBank);
        }
    }
}
