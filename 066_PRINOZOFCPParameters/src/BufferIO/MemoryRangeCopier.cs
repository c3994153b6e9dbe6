/*
 * Copies a byte range from any memory bank into the bank fixed at construction by issuing one copy
 * command addressed in words. Word sizes for both banks come from the bank property provider, so
 * each range must start on a word boundary of its own bank, and the two lengths must match in
 * bytes.
 */
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Protocols;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;
using System;
using System.Globalization;

namespace PRINOZO.FCP.Parameters.BufferIO
{
    public class MemoryRangeCopier : ICanCopyMemoryData
    {
        private readonly MemoryIdentifier _targetMemory;
        private readonly ICopyMemoryCommand _copyMemoryCommand;
        private readonly IMemoryBankPropertyProvider _bankPropertyProvider;
        private readonly  ICategorizedLogger _logger;


        /// <summary>
        /// All four dependencies are required, and each null argument is rejected before any field
        /// is set.
        /// </summary>
        public MemoryRangeCopier(MemoryIdentifier targetMemory, ICopyMemoryCommand copyMemoryCommand, IMemoryBankPropertyProvider memoryBankPropertyProvider, ICategorizedLogger logger)
        {
            if (targetMemory == null)
                throw new ArgumentNullException("targetMemory");
            if (copyMemoryCommand == null)
                throw new ArgumentNullException("copyMemoryCommand");
            if (memoryBankPropertyProvider == null)
                throw new ArgumentNullException("memoryBankPropertyProvider");
            if (logger == null)
                throw new ArgumentNullException("logger");

            _targetMemory = targetMemory;
            _copyMemoryCommand = copyMemoryCommand;
            _bankPropertyProvider = memoryBankPropertyProvider;
            _logger = logger;
        }

        #region Implementation of ICanCopyMemoryData

        public void CopyMemoryData(MemoryIdentifier sourceMemory, AddressRange sourceRange, AddressRange targetRange)
        {
            if (sourceMemory == null)
                throw new ArgumentNullException("sourceMemory");
            if (sourceRange == null)
                throw new ArgumentNullException("sourceRange");
            if (targetRange == null)
                throw new ArgumentNullException("targetRange");

            // Only the lengths are compared, because the copy command receives a single byte count
            // for both sides.
            if (sourceRange.ByteCount != targetRange.ByteCount)
            {
                throw new ArgumentException("Source and target ranges must have the same length", "targetRange");
            }

            var sourceWordSize = _bankPropertyProvider.MemoryBankProperties[sourceMemory].WordSizeInBytes;
            var targetWordSize = _bankPropertyProvider.MemoryBankProperties[_targetMemory].WordSizeInBytes;

            // For example, with a source word size of 2 and a target word size of 4, source byte
            // index 10 and target byte index 12 pass, while a target byte index of 6 throws.
            if (sourceRange.ByteIndex % sourceWordSize != 0 || targetRange.ByteIndex % targetWordSize != 0)
            {
                throw new ArgumentException("Source and target ranges must be on their respective word boundaries.");
            }

            // Both divisions are exact after the check above: byte index 10 with 2-byte words
            // gives word 5, and byte index 12 with 4-byte words gives word 3.
            int sourceWordIndex = sourceRange.ByteIndex / sourceWordSize;
            int targetWordIndex = targetRange.ByteIndex / targetWordSize;

            _logger.LogMessage(LogLevel.Debug, String.Format(CultureInfo.InvariantCulture, "Copying address range {0} in {1} to range {2} in {3}", sourceRange, sourceMemory, targetRange, _targetMemory));

            // Start positions are passed as word indexes, while the length stays in bytes.
            _copyMemoryCommand.CopyMemory(
                sourceMemory,
                sourceWordIndex,
                _targetMemory,
                targetWordIndex,
                sourceRange.ByteCount
                );
        }

        #endregion
    }
}
