/*
 * Writes dirty memory regions by sending the changed bytes through the set-parameters command and
 * can verify them afterwards. Instances come only from CreateIfValid, which returns null when the
 * base finds no dirty ranges, when the command doesn't support the target memory, or when the word
 * size exceeds MaxWordSize. The base CommitAsync first reads unknown words into the known
 * segments. CommitProtectedAsync then sends the known data within the dirty ranges and checks it
 * for non-volatile memory. The estimated overhead adds the set-parameters cost to the verification
 * cost for the same dirty ranges.
 */
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Strategies.Implementations
{
    public class SpecificLocationsWriteTransaction : WriteTransactionBase
    {
        private const int MaxWordSize = 4;

        public static SpecificLocationsWriteTransaction CreateIfValid(MemoryIdentifier targetMemory, BufferSegmentCollection knownSegments, AddressRangeCollection dirtyRanges,
            bool verify, IMemoryBankPropertyProvider memoryBankPropertyProvider, IReadAndVerifyDataCommand readAndVerifyCommand,
            ISetParametersCommand setParametersCommand, bool isSsiChecksumSupported, ICalculateChecksumCommand calculateChecksumCommand, IReadStrategy readStrategy)
        {
            return ValidateTransaction(new SpecificLocationsWriteTransaction(targetMemory, knownSegments, dirtyRanges, verify, memoryBankPropertyProvider, readAndVerifyCommand, setParametersCommand, isSsiChecksumSupported, calculateChecksumCommand, readStrategy));
        }

        private SpecificLocationsWriteTransaction(MemoryIdentifier targetMemory, BufferSegmentCollection knownSegments, AddressRangeCollection dirtyRanges,
            bool verify, IMemoryBankPropertyProvider memoryBankPropertyProvider, IReadAndVerifyDataCommand readAndVerifyCommand,
            ISetParametersCommand setParametersCommand, bool isSsiChecksumSupported, ICalculateChecksumCommand calculateChecksumCommand, IReadStrategy readStrategy)
            : base(targetMemory, knownSegments, dirtyRanges, verify, memoryBankPropertyProvider, readAndVerifyCommand, readStrategy)
        {
            // SetParametersCommand is required because IsValid calls it; the checksum command may
            // be null, and then verification reads the data back instead.
            SetParametersCommand = setParametersCommand.ThrowIfNull(nameof(setParametersCommand));
            IsSsiChecksumSupported = isSsiChecksumSupported;
            CalculateChecksumCommand = calculateChecksumCommand;
        }

        public ISetParametersCommand SetParametersCommand { get; }
        public bool IsSsiChecksumSupported { get; }

        public ICalculateChecksumCommand CalculateChecksumCommand { get; }

        protected override bool IsValid => base.IsValid && SetParametersCommand.IsSupportedFor(TargetMemory) && (WordSizeInBytes <= MaxWordSize);

        protected override double GetEstimatedCommandExecutionOverhead()
        {
            var setParametersOverhead = SetParametersCommand.GetEstimatedCommandExecutionOverhead(TargetMemory, DirtyRanges);
            var verificationOverhead = GetEstimatedExecutionOverheadForVerification(DirtyRanges, IsSsiChecksumSupported, CalculateChecksumCommand);

            return setParametersOverhead + verificationOverhead;
        }

        protected override async Task<BufferSegmentCollection> CommitProtectedAsync(BufferSegmentCollection knownSegments)
        {
            // Changes are the known bytes that fall inside the word-expanded dirty ranges,
            // including words that CommitAsync has just read in.
            var changes = GetExpandedChanges(knownSegments);

            await SetParametersCommand.SetParametersAsync(TargetMemory, changes).ConfigureAwait(false);
            // Volatile memory is never verified here, even when Verify is set.
            if (!TargetMemory.IsVolatile)
            {
                await VerifyWrittenChangesAsync(changes, IsSsiChecksumSupported, CalculateChecksumCommand).ConfigureAwait(false);
            }
            // The segments passed in are returned as the new known state, since the written bytes
            // were taken from them.
            return knownSegments;
        }
    }
}
