/*
 * Holds a device image as segment collections keyed by memory bank, built up one segment at a time
 * or by merging another image, then hands each bank's collection to a caller-supplied sink in
 * turn. While EntryPoint is still null, a segment added to the Pram bank sets it, using the word
 * size from the bank properties given at construction, so those properties must contain Pram.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.Common.Parameters.MemoryModel
{
    /// <summary>
    /// This class should not be serializable. It is sometimes referred to
    /// internally as ImageFile. Not all the data exists at one time so the
    /// serialization operation can become prohibitive.
    /// </summary>
    public class ObjectFile : IObjectFile, IDeviceImage
    {
        public IReadOnlyDictionary<MemoryIdentifier, BufferSegmentCollection> Data => _data;

        private readonly Dictionary<MemoryIdentifier, BufferSegmentCollection> _data = new();
        private readonly IDictionary<MemoryIdentifier, MemoryProperties> _memoryBankProperties;

        public ObjectFile(IDictionary<MemoryIdentifier, MemoryProperties> memoryBankProperties)
        {
            _memoryBankProperties = memoryBankProperties;
        }

        public ObjectFile(
            MemoryIdentifier memoryBank,
            BufferSegmentCollection bufferSegments,
            IDictionary<MemoryIdentifier, MemoryProperties> memoryBankProperties)
        {
            _data[memoryBank] = bufferSegments;
            _memoryBankProperties = memoryBankProperties;
        }

        public BufferSegmentCollection BufferSegmentsFor(MemoryIdentifier memoryBank)
        {
            _data.TryGetValue(memoryBank, out var segments);
            // A bank with no entry yields a fresh empty collection that is not stored, so adding
            // to it leaves this file unchanged.
            return segments ?? new BufferSegmentCollection();
        }

        public void ReplaceBufferSegments(MemoryIdentifier memoryBank, BufferSegmentCollection newBufferSegments)
        {
            _data[memoryBank] = newBufferSegments;
        }

        public void Add(MemoryIdentifier memory, IBufferSegment segment)
        {
            if (memory == MemoryIdentifier.Pram && EntryPoint is null)
            {
                var pram = _memoryBankProperties[MemoryIdentifier.Pram];
                // Turns the segment's byte address into a word address; e.g. ByteIndex 512 in a
                // bank with 4-byte words gives entry point 128.
                var newEntryPoint = segment.Location.ByteIndex / pram.WordSizeInBytes;
                // This check runs before the segment is stored, so an address outside 0..65535
                // throws and the segment is not added.
                if (newEntryPoint is < 0 or > ushort.MaxValue)
                {
                    throw new InvalidOperationException("Specified entry point outside of valid bounds.");
                }

                EntryPoint = (uint)newEntryPoint;
            }

            if (!_data.ContainsKey(memory))
            {
                _data.Add(memory, new BufferSegmentCollection());
            }

            _data[memory].Add(segment);
        }

        public void Add(IObjectFile secondFile)
        {
            foreach (var (memory, segments) in secondFile.Data)
            {
                if (!_data.ContainsKey(memory))
                {
                    // The other file's collection object is stored as is, so both files then share
                    // it and later Adds to this bank change it in both; merging never sets
                    // EntryPoint.
                    _data.Add(memory, segments);
                }
                else
                {
                    _data[memory].AddRange(segments);
                }
            }
        }

        public uint? EntryPoint { get; set; }

        public void WriteImage(Action<MemoryIdentifier, BufferSegmentCollection> writeSink)
        {
            // Banks go out in the dictionary's enumeration order; the sink must not add banks to
            // this file while it runs, since changing a Dictionary during enumeration throws.
            foreach (var (memory, buffers) in _data)
            {
                writeSink(memory, buffers);
            }
        }

        public async Task WriteImageAsync(Func<MemoryIdentifier, BufferSegmentCollection, Task> writeSink)
        {
            foreach (var (memory, buffers) in _data)
            {
                // Each sink call is awaited before the next bank starts, so writes run one after
                // another.
                await writeSink(memory, buffers).ConfigureAwait(false);
            }
        }

        public int GetWordSizeInBytes(MemoryIdentifier memoryIdentifier) => _memoryBankProperties[memoryIdentifier].WordSizeInBytes;
    }
}
