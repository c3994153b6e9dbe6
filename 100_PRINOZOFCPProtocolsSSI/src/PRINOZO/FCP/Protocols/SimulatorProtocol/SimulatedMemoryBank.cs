/*
 * Models a memory bank of TotalSize bytes in which only a window of bytes is stored: the backing
 * array begins at BackingDataOffset, and every other address reads as zero. The indexer maps bank
 * addresses into that window. When a nonzero byte is written outside it, the indexer grows the
 * array, and moves the offset down if the write lies below the window. SetData ORs buffer segments
 * into the bank through the same indexer. Implicit conversions turn a byte array into a bank
 * starting at offset 0, and turn a bank back into a full TotalSize array.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PRINOZO.Common.Parameters.MemoryModel;

namespace PRINOZO.FCP.Protocols.SimulatorProtocol
{
    public class SimulatedMemoryBank
    {
        /// <summary>
        /// Holds the caller's array by reference, so writes inside the window also change that
        /// array until a grow replaces it with a new one.
        /// </summary>
        private byte[] _backingData;

        public IReadOnlyList<byte> BackingData => _backingData;

        public int TotalSize { get;  }

        public int BackingDataOffset { get; private set; }

        public SimulatedMemoryBank(byte[] backingData, uint totalSize, uint backingDataOffset)
        {
            var backingDataLength = backingData.Length;
            // For example, 4 bytes at offset 10 need a total size of at least 14.
            if ((backingDataLength + backingDataOffset) > totalSize)
            {
                var message = string.Format(CultureInfo.InvariantCulture,
                    "The backing data size ({0}) combined with the offset ({1}) cannot exceed the total size ({2}) of the bank.", backingDataLength, backingDataOffset, totalSize);
                throw new ArgumentOutOfRangeException(nameof(totalSize), message);
            }

            _backingData = backingData;
            TotalSize = (int) totalSize;
            BackingDataOffset = (int) backingDataOffset;
        }

        public void SetData(BufferSegmentCollection segments)
        {
            foreach (var bufferSegment in segments)
            {
                var bufferSegmentData = bufferSegment.Data;
                // Segment locations are bank byte addresses; the indexer maps them into the
                // backing array, e.g. byte 0x110 with offset 0x100 lands at index 0x10.
                var index = bufferSegment.Location.ByteIndex;

                for (var i = 0; i < bufferSegmentData.Length; i++)
                {
                    // Bits are ORed in rather than assigned, so a segment can set bits but never
                    // clears bits already set; a zero byte outside the window leaves the array
                    // unchanged.
                    this[index] |= bufferSegmentData[i];
                    index++;
                }
            }
        }

        public byte this[int index]
        {
            get
            {
                // Bounds are checked against TotalSize, not against the backing array; an address
                // inside the bank but outside the window returns 0 below.
                if (index < 0 || index >= TotalSize)
                {
                    throw new ArgumentOutOfRangeException(nameof(index), "The index/key value was out of range.");
                }

                // For example, with offset 4 and a 3-byte array, addresses 4 to 6 are stored and
                // map to indices 0 to 2.
                if (index >= BackingDataOffset && index < (_backingData.Length + BackingDataOffset))
                {
                    var backingIndex = index - BackingDataOffset;
                    return _backingData[backingIndex];
                }

                return 0;
            }
            set
            {
                if (index < 0 || index >= TotalSize)
                {
                    throw new ArgumentOutOfRangeException(nameof(index), "The index/key value was out of range.");
                }

                if (index >= BackingDataOffset && index < (_backingData.Length + BackingDataOffset))
                {
                    var backingIndex = index - BackingDataOffset;
                    _backingData[backingIndex] = value;
                }
                else
                {
                    // A zero outside the window already reads as zero, so nothing is stored and
                    // the array keeps its size.
                    if (value == 0)
                    {
                        return;
                    }

                    var backingIndex = index - BackingDataOffset;
                    byte[] array;

                    // Grows the window upward: with offset 4, length 3 and index 9, backingIndex is 5 and
                    // the array becomes 6 bytes, the old data at the front.
                    if (backingIndex > 0)
                    {
                        // The new array zero-fills any addresses between the old end of the window
                        // and the new byte.
                        array = new byte[backingIndex + 1];
                        _backingData.CopyTo(array, 0);
                        array[index - BackingDataOffset] = value;
                    }
                    else if (backingIndex < 0)
                    {
                        // Grows the window downward: with offset 4, length 3 and index 1,
                        // backingIndex is -3, so the array becomes 6 bytes with the old data at 3
                        // to 5, and the offset moves to 1.
                        array = new byte[Math.Abs(backingIndex) + _backingData.Length];
                        _backingData.CopyTo(array, Math.Abs(backingIndex));
                        array[0] = value;
                        BackingDataOffset = index;
                    }
                    else
                    {
                        // backingIndex is 0 here only when the array is empty, because otherwise
                        // the address at the offset would lie inside the window.
                        array = new byte[1];
                        array[0] = value;
                    }

                    _backingData = array;
                }
            }
        }

        public static implicit operator SimulatedMemoryBank(byte[] byteData)
        {
            // Total size equals the array length and the offset is 0, so the whole array is the
            // window.
            return new SimulatedMemoryBank(byteData, (uint)byteData.Length, 0);
        }

        public static implicit operator byte[] (SimulatedMemoryBank bank)
        {
            // Fills a fresh array of TotalSize bytes, with zeros outside the window; for example,
            // total 8, offset 2 and a 3-byte window copy into indices 2 to 4.
            var copy = new byte[bank.TotalSize];
            Array.Copy(bank.BackingData.ToArray(), 0, copy, bank.BackingDataOffset, bank.BackingData.Count());
            return copy;
        }
    }
}
