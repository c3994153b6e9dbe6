/*
 * Gives parameter definitions a scratch buffer that ignores every address: reads of any range
 * return bytes from the start of the backing array, and writes always land at byte 0. This lets
 * ParameterDefinition<T>.AdjustToDefinitionPrecision write a parameter's encoded segments and
 * decode them again in a buffer only ByteSize long, whatever the parameter's real byte offset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Parameters.MemoryModel;

namespace PRINOZO.Common.Parameters.PhysicalDefinitions
{
    internal class OffsetIndependentRandomAccessBuffer : IRandomAccessBuffer
    {
        private readonly ArrayBackedRandomAccessBuffer _backing;

        internal OffsetIndependentRandomAccessBuffer(int size)
        {
            _backing = new ArrayBackedRandomAccessBuffer(size);
        }

        public int ByteCount => _backing.ByteCount;

        public byte[] Read(AddressRange rangeToRead)
        {
            // Only the range's length counts; a range at byte 12 with 2 bytes returns backing
            // bytes 0 and 1.
            return _backing.Read(new AddressRange(0, rangeToRead.ByteCount));
        }

        public byte[] Read(IEnumerable<AddressRange> rangesToRead)
        {
            var first = rangesToRead.FirstOrDefault();
            // An empty sequence throws before anything is read.
            if (first == null)
            {
                throw new ArgumentException("Cannot read an empty collection of ranges", nameof(rangesToRead));
            }

            var seg = new BufferSegment(first, Read(first), false);
            foreach (var range in rangesToRead.Skip(1))
            {
                seg.Add(new BufferSegment(range, Read(range), false), true);
            }

            return seg.Data;
        }

        public byte[] ReadToEnd(int startByteIndex = 0)
        {
            return _backing.ReadToEnd(0);
        }

        public void SetBytes(byte[] data, int destinationByteOffset = 0, int sourceOffset = 0, int sourceLength = -1)
        {
            _backing.SetBytes(data, 0, sourceOffset, sourceLength);
        }

        public void SetData(IEnumerable<IBufferSegment> segmentsToCopy)
        {
            foreach (var seg in segmentsToCopy)
            {
                SetData(seg);
            }
        }

        public void SetData(IBufferSegment segmentToCopy)
        {
            // The segment's address is dropped, so each segment overwrites from byte 0, and a
            // later segment replaces the earlier one's bytes.
            SetBytes(segmentToCopy.Data, 0, 0, -1);
        }
    }
}
