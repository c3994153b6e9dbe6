/*
 * Provides the steps shared by write transactions on one memory bank. These are: expanding dirty
 * ranges to word bounds, finding which of those words have no known data, reading them, and
 * handing the combined data to a subclass commit. CommitAsync reads the unknown words through the
 * read strategy, adds them to a collection built from KnownSegments and passes that collection to
 * CommitProtectedAsync. Transactions are ordered by estimated execution overhead, which is the
 * subclass's command cost plus the read of unknown words. Helpers let subclasses write a segment,
 * verify written changes and estimate costs, choosing the verifying or the plain command by
 * Verify.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Strategies.Implementations
{
    public abstract class WriteTransactionBase : IWriteTransaction
    {
        private readonly IReadStrategy _readStrategy;
        /// <summary>
        /// These results are computed on first use and reused by later reads of their properties.
        /// </summary>
        private double? _estimatedExecutionOverhead;
        private readonly AddressRangeCollection _originalDirtyRanges;
        private AddressRangeCollection _expandedDirtyRanges;
        private AddressRangeCollection _unknownRanges;

        protected WriteTransactionBase(MemoryIdentifier targetMemory, BufferSegmentCollection knownSegments,
            AddressRangeCollection dirtyRanges, bool verify, IMemoryBankPropertyProvider memoryBankPropertyProvider,
            IReadAndVerifyDataCommand readAndVerifyCommand, IReadStrategy readStrategy)
        {
            _readStrategy = readStrategy.ThrowIfNull(nameof(readStrategy));
            memoryBankPropertyProvider.ThrowIfNull(nameof(memoryBankPropertyProvider));
            TargetMemory = targetMemory.ThrowIfNull(nameof(targetMemory));
            KnownSegments = knownSegments.ThrowIfNull(nameof(knownSegments));
            _originalDirtyRanges = dirtyRanges.ThrowIfNull(nameof(dirtyRanges));
            Verify = verify;
            ReadAndVerifyCommand = readAndVerifyCommand.ThrowIfNull(nameof(readAndVerifyCommand));
            // TargetMemory must be assigned before this lookup, which fixes the word size used for
            // all offset and expansion arithmetic.
            WordSizeInBytes = memoryBankPropertyProvider.MemoryBankProperties[TargetMemory].WordSizeInBytes;
        }

        public MemoryIdentifier TargetMemory { get; }
        public BufferSegmentCollection KnownSegments { get; }
        public bool Verify { get; }

        public ushort WordSizeInBytes { get; }

        public IReadAndVerifyDataCommand ReadAndVerifyCommand { get; set; }

        /// <summary>
        /// A transaction with no dirty ranges is invalid, so ValidateTransaction turns it into
        /// null.
        /// </summary>
        protected virtual bool IsValid => DirtyRanges.Any();

        public double EstimatedExecutionOverhead
        {
            get
            {
                if (!_estimatedExecutionOverhead.HasValue)
                {
                    var overhead = GetEstimatedCommandExecutionOverhead();
                    // The read cost is added only when some dirty words lack known data and must
                    // be fetched before the write.
                    if (UnknownWords.Any())
                    {
                        overhead += ReadAndVerifyCommand.GetEstimatedCommandExecutionOverhead(TargetMemory, UnknownWords);
                    }
                    _estimatedExecutionOverhead = overhead;
                }
                return _estimatedExecutionOverhead.Value;
            }
        }

        public AddressRangeCollection DirtyRanges => _expandedDirtyRanges ?? (_expandedDirtyRanges = GetExpandedDirtyRanges(_originalDirtyRanges));

        protected AddressRangeCollection UnknownWords
        {
            get
            {
                // These are the dirty ranges minus the addresses covered by known segments,
                // widened to whole words; CommitAsync reads exactly these.
                return _unknownRanges ?? (_unknownRanges = DirtyRanges.Except(KnownSegments.AddressRanges()).ExpandRangesToWordBounds(WordSizeInBytes));
            }
        }

        protected virtual AddressRangeCollection GetExpandedDirtyRanges(AddressRangeCollection originalDirtyRanges)
        {
            return originalDirtyRanges.ExpandRangesToWordBounds(WordSizeInBytes);
        }

        protected BufferSegmentCollection GetExpandedChanges(BufferSegmentCollection knownSegments)
        {
            // Known segments are trimmed to the dirty ranges, so only bytes inside dirty words are
            // written.
            return knownSegments.Intersection(DirtyRanges);
        }

        public BufferSegmentCollection Commit()
        {
            return CommitAsync().AwaitSynchronously();
        }

        public async Task<BufferSegmentCollection> CommitAsync()
        {
            // The read result goes into a collection built from KnownSegments, and that
            // collection, not KnownSegments itself, is passed to the subclass.
            var newKnownSegments = new BufferSegmentCollection(KnownSegments);

            var readResult = await _readStrategy.ReadAsync(TargetMemory, UnknownWords, true).ConfigureAwait(false);
            newKnownSegments.AddRange(readResult, false);

            return await CommitProtectedAsync(newKnownSegments).ConfigureAwait(false);
        }

        protected abstract double GetEstimatedCommandExecutionOverhead();

        protected abstract Task<BufferSegmentCollection> CommitProtectedAsync(BufferSegmentCollection knownSegments);

        public int CompareTo(IWriteTransaction other)
        {
            var difference = EstimatedExecutionOverhead - other.EstimatedExecutionOverhead;
            // The difference is clamped to the int range and truncated: overheads of 3.7 and 1.2
            // give 2, and a difference under 1 compares as equal.
            return (int)Math.Min(int.MaxValue, Math.Max(int.MinValue, difference));
        }

        protected async Task WriteSingleSegmentAsync(IBufferSegment segmentToWrite, IWriteAndVerifyDataCommand writeAndVerifyCommand, IWriteDataCommand writeCommand)
        {
            // Verify selects the verifying write. Either way the offset is in words: a segment at
            // byte 8 with 4-byte words is written at word 2.
            Func<byte[], MemoryIdentifier, int, Task> function = Verify ? (Func<byte[], MemoryIdentifier, int, Task>)writeAndVerifyCommand.WriteAsync : writeCommand.WriteAsync;
            await function(segmentToWrite.Data, TargetMemory, segmentToWrite.Location.ByteIndex / WordSizeInBytes).ConfigureAwait(false);
        }

        protected double GetEstimatedCommandExecutionOverheadForBasicWrite(AddressRange dirtyRange, IWriteAndVerifyDataCommand writeAndVerifyCommand, IWriteDataCommand writeCommand)
        {
            if (dirtyRange == null)
            {
                throw new ArgumentNullException(nameof(dirtyRange));
            }
            var rangeCollection = new AddressRangeCollection(dirtyRange);
            // The single-range overload wraps the range in a collection and defers to the
            // collection overload.
            return GetEstimatedCommandExecutionOverheadForBasicWrite(rangeCollection, writeAndVerifyCommand, writeCommand);
        }

        protected double GetEstimatedCommandExecutionOverheadForBasicWrite(AddressRangeCollection dirtyRanges, IWriteAndVerifyDataCommand writeAndVerifyCommand, IWriteDataCommand writeCommand)
        {
            dirtyRanges.ThrowIfNull(nameof(dirtyRanges));
            writeCommand.ThrowIfNull(nameof(writeCommand));
            writeAndVerifyCommand.ThrowIfNull(nameof(writeAndVerifyCommand));
            // Both commands must be non-null even though only the one chosen by Verify is asked
            // for its estimate.
            return (Verify ? (ICanEstimateCommandExecutionOverhead)writeAndVerifyCommand : writeCommand).GetEstimatedCommandExecutionOverhead(TargetMemory, dirtyRanges);
        }

        protected async Task VerifyWrittenChangesAsync(BufferSegmentCollection changes, bool isSsiChecksumSupported, ICalculateChecksumCommand calculateChecksumCommand)
        {
            if (!Verify)
            {
                return;
            }

            // When SSI checksums are supported, no read-back or checksum comparison is done here.
            if (isSsiChecksumSupported)
            {
                return;
            }

            foreach (var change in changes)
            {
                var wordOffset = change.Location.ByteIndex / WordSizeInBytes;
                var dataLengthInBytes = change.Location.ByteCount;
                bool isDataTheSame;
                // When a checksum command is present, it compares a device-side checksum with one
                // generated locally from the written bytes; otherwise the bytes are read back and
                // compared in full.
                if (calculateChecksumCommand != null)
                {
                    var checksum = ChecksumGenerator.Common.GenerateChecksum(change.Data);
                    isDataTheSame =
                        calculateChecksumCommand.CalculateChecksum(TargetMemory, wordOffset, dataLengthInBytes) == checksum;
                }
                else
                {
                    var dataFromMemory = await ReadAndVerifyCommand.ReadAsync(TargetMemory, wordOffset, dataLengthInBytes).ConfigureAwait(false);
                    isDataTheSame = dataFromMemory.SequenceEqual(change.Data);
                }

                if (!isDataTheSame)
                {
                    // The first mismatch stops the loop; the message gives the memory name with
                    // the word offset and byte length.
                    throw new ChecksumException(FormattableString.Invariant($"Checksum exception occurred when writing {TargetMemory.Name}[{wordOffset}:{dataLengthInBytes}]"));
                }
            }
        }

        protected double GetEstimatedExecutionOverheadForVerification(AddressRangeCollection dirtyRanges, bool isSsiChecksumSupported, ICalculateChecksumCommand calculateChecksumCommand)
        {
            double readOverhead = 0;
            if (Verify && !isSsiChecksumSupported)
            {
                // This follows the branch order of VerifyWrittenChangesAsync: the estimate uses
                // the checksum command when present and the read-back command otherwise, and it is
                // zero without verification.
                ICanEstimateCommandExecutionOverhead readCommand = calculateChecksumCommand ?? (ICanEstimateCommandExecutionOverhead)ReadAndVerifyCommand;
                readOverhead = readCommand.GetEstimatedCommandExecutionOverhead(TargetMemory, dirtyRanges);
            }
            return readOverhead;
        }

        protected static T ValidateTransaction<T>(T transaction) where T : WriteTransactionBase
        {
            // Factories return null instead of an invalid transaction, so callers must check for
            // null.
            return transaction.IsValid ? transaction : null;
        }
    }
}
