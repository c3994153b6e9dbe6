namespace PRINOZO.FCP.Protocols.SSI.Wired
{
    using System;
    using System.Linq;

    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Parameters.MemoryModel;

    /// <summary>
    /// Used for building copy memory structures for version 3 of slave command format.
    /// </summary>
    public class CopyMemoryStructureFormattingStrategyV3 : CopyMemoryStructureFormattingStrategyV2
    {
        /// <summary>Initializes a new instance of the <see cref="CopyMemoryStructureFormattingStrategyV3" /> class.</summary>
        public CopyMemoryStructureFormattingStrategyV3()
            : base()
        {           
        }

        /// <summary>Creates the copy memory structure.</summary>
        /// <param name="sourceMemory">The source memory.</param>
        /// <param name="sourceAddress">The source word address.</param>
        /// <param name="targetMemory">The target memory.</param>
        /// <param name="targetAddress">The target word address.</param>
        /// <param name="length">The length.</param>
        /// <returns>
        /// A byte array containing copy memory structure.
        /// </returns>
        public override byte[] CreateCopyMemoryStructure(MemoryIdentifier sourceMemory, int sourceAddress, MemoryIdentifier targetMemory, int targetAddress, int length)
        {
            // Validation runs before any bytes are built, so a failing argument throws and no
            // partial structure is returned.
            this.ValidateArguments(sourceMemory, sourceAddress, targetMemory, targetAddress, length);

            // Length and both word addresses use the same word size inherited from the base, so
            // all three fields share one width.
            var lengthBytes = IntExtensions.ToBigEndianBytes(length, CopyMemoryStructureWordSize);
            var sourceAddressBytes = IntExtensions.ToBigEndianBytes(sourceAddress, CopyMemoryStructureWordSize);
            var targetAddressBytes = IntExtensions.ToBigEndianBytes(targetAddress, CopyMemoryStructureWordSize);

            // The layout is length, source address, target address, source bank ID, target bank
            // ID. Each field is big-endian, and each bank ID is one byte looked up from BankInfo;
            // an unknown memory identifier fails at this lookup.
            return lengthBytes.Concat(sourceAddressBytes).Concat(targetAddressBytes)
                .Concat(new[] { BankInfo.MemoryBankProperties[sourceMemory].ID }).Concat(new[] { BankInfo.MemoryBankProperties[targetMemory].ID }).ToArray();
        }

        /// <summary>Method where deriving classes can specify addition address space validation.</summary>
        /// <param name="sourceMemory">The source memory.</param>
        /// <param name="sourceAddress">The source word address.</param>
        /// <param name="targetMemory">The target memory.</param>
        /// <param name="targetAddress">The target word address.</param>
        /// <param name="length">The length.</param>
        protected override void ValidateArguments(MemoryIdentifier sourceMemory, int sourceAddress, MemoryIdentifier targetMemory, int targetAddress, int length)
        {
            // Adds no check of its own; this override only keeps a place where V3 can tighten
            // validation later.
            base.ValidateArguments(sourceMemory, sourceAddress, targetMemory, targetAddress, length);
        }

        /// <summary>Determines whether this instance of CopyMemoryCommand can be executed for the specified source and target memories.</summary>
        /// <param name="sourceMemoryBank">The source memory.</param>
        /// <param name="targetMemoryBank">The target memory.</param>
        /// <returns>
        ///   <c>true</c> if [is copy supported by the specified memory banks]; otherwise, <c>false</c>.
        /// </returns>
        public override bool IsCopySupported(MemoryIdentifier sourceMemoryBank, MemoryIdentifier targetMemoryBank)
        {
            // Both banks are checked together, so copying is refused if either one is listed in
            // InvalidMemories.
            var checkedMemories = new[] { sourceMemoryBank, targetMemoryBank };
            
            // Returns true when neither bank is in InvalidMemories; with an empty InvalidMemories
            // every pair is allowed.
            return !InvalidMemories.Any(m => checkedMemories.Contains(m));
        }
    }
}
