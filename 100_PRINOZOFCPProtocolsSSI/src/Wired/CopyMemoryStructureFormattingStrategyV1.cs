/*
 * Validates a memory-copy request and encodes it as bytes. Length, source address and target
 * address each use the configured word size in big-endian order. Each bank ID is then placed in
 * the last byte of a word whose leading bytes are zero. Bank IDs come from the injected BankInfo,
 * which must be set before a structure is created. Validation rejects null banks, negative
 * addresses, non-positive lengths, ranges beyond the address width and unsupported bank pairs.
 * Subclasses can change both the layout and the rules through the virtual members.
 */
using System;
using System.Globalization;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.MemoryModel;

namespace PRINOZO.FCP.Protocols.SSI.Wired
{
    public class CopyMemoryStructureFormattingStrategyV1 : ICopyMemoryStructureFormattingStrategy
    {
        protected const string CopyNotSupportedStringFormat = "Copying from {0} to {1} is not valid";

        /// <summary>
        /// Injected by the component framework. Both the source and target banks are looked up in
        /// MemoryBankProperties for every structure built.
        /// </summary>
        [NeedsDependency] protected IMemoryBankPropertyProvider BankInfo;

        protected readonly int CopyMemoryStructureWordSize;

        private readonly int _addressSizeInBits;

        /// <summary>
        /// The address width defaults to 17 bits and limits how far a copy may reach. The word size
        /// must be at least 1.
        /// </summary>
        public CopyMemoryStructureFormattingStrategyV1(int copyMemoryStructureWordSize, int addressSizeInBits = 17)
        {
            if (copyMemoryStructureWordSize < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(copyMemoryStructureWordSize),
                    copyMemoryStructureWordSize, "Value must be greater than zero");
            }

            CopyMemoryStructureWordSize = copyMemoryStructureWordSize;
            _addressSizeInBits = addressSizeInBits;
        }

        public virtual byte[] CreateCopyMemoryStructure(MemoryIdentifier sourceMemory, int sourceAddress,
            MemoryIdentifier targetMemory, int targetAddress, int length)
        {
            ValidateArguments(sourceMemory, sourceAddress, targetMemory, targetAddress, length);

            // The five fields appear in a fixed order: length, source, target, source bank, target
            // bank. With a word size of 3, the bank part is 00 00 followed by the source ID, then
            // 00 00 followed by the target ID.
            var byteLength = length.ToBigEndianBytes(wordSize: CopyMemoryStructureWordSize);
            var byteSourceAddress = sourceAddress.ToBigEndianBytes(wordSize: CopyMemoryStructureWordSize);
            var byteTargetAddress = targetAddress.ToBigEndianBytes(wordSize: CopyMemoryStructureWordSize);
            return byteLength.Concat(byteSourceAddress)
                .Concat(byteTargetAddress)
                .Concat(Enumerable.Repeat((byte)0, CopyMemoryStructureWordSize - 1))
                .Concat(new[] { BankInfo.MemoryBankProperties[sourceMemory].ID })
                .Concat(Enumerable.Repeat((byte)0, CopyMemoryStructureWordSize - 1))
                .Concat(new[] { BankInfo.MemoryBankProperties[targetMemory].ID })
                .ToArray();
        }

        protected virtual void ValidateArguments(MemoryIdentifier sourceMemory, int sourceAddress,
            MemoryIdentifier targetMemory, int targetAddress, int length)
        {
            if (sourceMemory == null)
            {
                throw new ArgumentNullException(nameof(sourceMemory));
            }

            if (targetMemory == null)
            {
                throw new ArgumentNullException(nameof(targetMemory));
            }

            if (sourceAddress < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(sourceAddress),
                    sourceAddress, "Value must not be negative");
            }

            if (targetAddress < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(targetAddress),
                    targetAddress, "Value must not be negative");
            }

            if (length < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(length), length, "Value must be positive");
            }

            // Both ranges are checked against the same limit for the address width, so a copy may
            // end exactly at the limit but not past it. If the limit is M, source M-10 with length
            // 10 passes and length 11 throws.
            var maxAddress = BitUtils.MaxUInt32ValueForBits(_addressSizeInBits);
            if (sourceAddress + length > maxAddress)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(sourceAddress), sourceAddress, "Cannot exceed addressable range");
            }

            if (targetAddress + length > maxAddress)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(targetAddress), targetAddress, "Cannot exceed addressable range");
            }

            // Runs last and through the virtual IsCopySupported, so a subclass's extra bank rules
            // apply without overriding this method.
            if (!IsCopySupported(sourceMemory, targetMemory))
            {
                // The invariant culture keeps the message format the same regardless of the
                // thread's culture settings.
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, CopyNotSupportedStringFormat,
                    sourceMemory.Name, targetMemory.Name));
            }
        }

        public virtual bool IsCopySupported(MemoryIdentifier sourceMemoryBank, MemoryIdentifier targetMemoryBank)
        {
            // Only an EEPROM-to-EEPROM copy is refused. EEPROM to another bank, or another bank to
            // EEPROM, is allowed.
            return !MemoryIdentifier.Eeprom.Equals(sourceMemoryBank) || !MemoryIdentifier.Eeprom.Equals(targetMemoryBank);
        }
    }
}
