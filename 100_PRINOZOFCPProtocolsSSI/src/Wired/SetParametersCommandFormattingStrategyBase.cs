namespace PRINOZO.FCP.Protocols.SSI.Wired
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using PRINOZO.Common.ComponentFramework;
    using PRINOZO.Common.ComponentFramework.Utils;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Parameters.MemoryModel;
    using PRINOZO.Common.Parameters.PhysicalDefinitions;

    /// <summary>
    /// Provides an abstract base for implementations of <see cref="ISetParametersCommandFormattingStrategy"/>.
    /// </summary>
    public abstract class SetParametersCommandFormattingStrategyBase : ISetParametersCommandFormattingStrategy
    {
        /// <summary>
        /// The dependency is injected by the component framework; GetCommandBuffer depends on it
        /// being set before the first call.
        /// </summary>
        [NeedsDependency]
        private readonly IMemoryBankPropertyProvider _bankPropertyProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="SetParametersCommandFormattingStrategyBase" /> class.
        /// </summary>
        /// <param name="headerFormattingStrategy">The base command slave command formatting strategy.</param>
        /// <param name="supportedMemories">The supported memories.</param>
        protected SetParametersCommandFormattingStrategyBase(ISlaveCommandFormattingStrategy headerFormattingStrategy,
            IEnumerable<MemoryIdentifier> supportedMemories)
        {
            // Neither argument is checked for null here; a null surfaces later, when a command is
            // formatted.
            this.HeaderFormattingStrategy = headerFormattingStrategy;
            this.SupportedMemories = supportedMemories;
        }

        /// <summary>
        /// Gets the supported memories for which the command can be formatted.
        /// </summary>
        /// <value>The supported memories.</value>
        public IEnumerable<MemoryIdentifier> SupportedMemories { get; }

        /// <summary>Gets the command header byte length.</summary>
        /// <value>The command header byte length.</value>
        public int SlaveCommandHeaderByteLength
        {
            // Forwarded from the header strategy, so this length always matches the header that
            // CreateCommandHeader builds.
            get { return HeaderFormattingStrategy.SlaveCommandHeaderByteLength; }
        }

        /// <summary>
        /// Gets the base command slave command formatting strategy.
        /// </summary>
        /// <value>The command formatter.</value>
        protected ISlaveCommandFormattingStrategy HeaderFormattingStrategy { get; }

        /// <summary>Gets a command buffer for the specified memory bank and byte buffer of the specified length.</summary>
        /// <param name="targetMemory">The target memory bank.</param>
        /// <param name="bufferSegments">The buffer segments containing data to set.</param>
        /// <returns>Byte array containing the command buffer.</returns>
        /// <exception cref="ArgumentOutOfRangeException">Thrown if the specified memory bank is not the supported memory bank for this command.</exception>
        /// <exception cref="ArgumentNullException">Thrown when targetMemory is null or bufferSegments is null or empty.</exception>
        public byte[] GetCommandBuffer(MemoryIdentifier targetMemory, BufferSegmentCollection bufferSegments)
        {
            if (targetMemory == null)
            {
                throw new ArgumentNullException(nameof(targetMemory));
            }

            // An empty collection is rejected with the same exception as null, because a command
            // with no data is not built.
            if (bufferSegments == null || !bufferSegments.Any())
            {
                throw new ArgumentNullException(nameof(bufferSegments));
            }

            // Checked before the bank properties are looked up, so an unsupported bank gives
            // ArgumentOutOfRangeException and not a lookup failure.
            if (!this.SupportedMemories.Contains(targetMemory))
            {
                throw new ArgumentOutOfRangeException(nameof(targetMemory), targetMemory, "SetParameters command is not supported for this memory");
            }

            var wordSize = _bankPropertyProvider.MemoryBankProperties[targetMemory].WordSizeInBytes;
            // Every segment is split into single-word segments, so the header counts words, not
            // caller segments. For example, 8 bytes in a bank with 4-byte words become 2 segments.
            var expandedBuffer = bufferSegments.SelectMany(segment => GetWordSegments(segment, wordSize)).ToArray();

            // The header is built from the expanded array, so its count includes every word
            // segment that follows.
            var result = CreateCommandHeader(expandedBuffer);
            foreach (var wordSegment in expandedBuffer)
            {
                // Word bytes are appended in segment order; each word carries its own bank ID and
                // address.
                result = result.Concat(GetBytesForWordSegment(wordSegment, targetMemory, _bankPropertyProvider));
            }

            return result;
        }

        /// <summary>Creates the command header for the specified expanded word segments.
        /// Expanded word segments contain only whole word segments for the command.</summary>
        /// <param name="wordSegments">Word segments for the command.</param>
        /// <returns>Byte array containing the command header.</returns>
        protected abstract byte[] CreateCommandHeader(IBufferSegment[] wordSegments);

        /// <summary>Gets the bytes for a word segment.</summary>
        /// <param name="wordSegment">The word segment.</param>
        /// <param name="targetMemory">The target memory bank.</param>
        /// <param name="memoryBankPropertyProvider">The memory bank property provider.</param>
        /// <returns>Byte array containing the bytes for the command.</returns>
        /// <exception cref="ArgumentNullException">Thrown when buffer is <c>null</c> or empty.</exception>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when the address range is set for the entire bank.</exception>
        /// <exception cref="NotSupportedException">Thrown when the target address is not aligned to a word.</exception>
        protected abstract byte[] GetBytesForWordSegment(IBufferSegment wordSegment, MemoryIdentifier targetMemory, IMemoryBankPropertyProvider memoryBankPropertyProvider);

        private static IEnumerable<IBufferSegment> GetWordSegments(IBufferSegment bufferSegment, int wordSizeInBytes)
        {
            // Only negative sizes are rejected here; a size of zero is not caught by this check.
            wordSizeInBytes.ThrowIfNegative(nameof(wordSizeInBytes));
            
            // Get all the word segments that will make up this range.
            var desiredWordSegments = bufferSegment.Location.ExpandToWordBounds(wordSizeInBytes).SplitOnWordBounds(wordSizeInBytes);

            foreach(var desiredWordSegment in desiredWordSegments)
            {
                var actualWordSegment = bufferSegment.Intersect(desiredWordSegment);

                // If the caller's data does not cover the whole word, the command is refused
                // instead of padding a partial word. For example, 3 bytes in a 4-byte word throw.
                if(!actualWordSegment.Location.Contains(desiredWordSegment))
                {
                    throw new ArgumentException("Provided range must only contain whole words", nameof(bufferSegment));
                }

                yield return actualWordSegment;
            }
        }
    }
}
