using System;
using System.Threading.Tasks;

namespace PRINOZO.Common.Parameters.MemoryModel
{
    /// <summary>
    /// Represents a device image that can be changed and written out.
    /// </summary>
    public interface IObjectFile : IDeviceImage
    {
        /// <summary>
        /// Replaces the buffer segments of a memory bank.
        /// </summary>
        /// <param name="memoryBank">The memory bank of interest</param>
        /// <param name="newBufferSegments">The segments that take the place of the existing ones</param>
        void ReplaceBufferSegments(MemoryIdentifier memoryBank, BufferSegmentCollection newBufferSegments);

        /// <summary>
        /// Adds a segment to a memory bank.
        /// </summary>
        /// <param name="memory">The memory bank of interest</param>
        /// <param name="segment">The segment to add</param>
        void Add(MemoryIdentifier memory, IBufferSegment segment);

        /// <summary>
        /// Adds the contents of another object file.
        /// </summary>
        /// <param name="secondFile">The object file to add</param>
        void Add(IObjectFile secondFile);

        /// <summary>
        /// Gets or sets the entry point.
        /// </summary>
        /// <value>The entry point, if any.</value>
        uint? EntryPoint { get; set; }

        /// <summary>
        /// Writes the image, memory bank by memory bank.
        /// </summary>
        /// <param name="writeSink">Receives each memory bank and its segments</param>
        void WriteImage(Action<MemoryIdentifier, BufferSegmentCollection> writeSink);

        /// <summary>
        /// Writes the image asynchronously, memory bank by memory bank.
        /// </summary>
        /// <param name="writeSink">Receives each memory bank and its segments</param>
        Task WriteImageAsync(Func<MemoryIdentifier, BufferSegmentCollection, Task> writeSink);

        /// <summary>
        /// Gets the word size in bytes of a memory bank.
        /// </summary>
        /// <param name="memoryIdentifier">The memory bank of interest</param>
        int GetWordSizeInBytes(MemoryIdentifier memoryIdentifier);
    }
}
