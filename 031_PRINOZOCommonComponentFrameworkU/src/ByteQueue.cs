/*
 * Implements a byte FIFO on a growing List<byte> with a read cursor, so reads never remove bytes
 * from the front. Enqueue appends, Dequeue copies from the cursor and advances it, Peek copies
 * without moving it, and the list is cleared once a dequeue takes the last byte.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.Common.ComponentFramework.Utils
{
    [SuppressMessage("Performance",
        "CA1819:Properties should not return arrays",
        Justification = "This is the only way to implement Peek and Dequeue.")]
    public class ByteQueue : IByteQueue
    {
        /// <summary>
        /// Index of the first unread byte in _bytes; bytes before it are already dequeued and stay
        /// in the list until the queue drains.
        /// </summary>
        private int _position;
        private readonly List<byte> _bytes;

        public ByteQueue()
        {
            _bytes = new List<byte>();
        }

        public ByteQueue(int capacity)
        {
            _bytes = new List<byte>(capacity);
        }

        public ByteQueue(IEnumerable<byte> initialBytes)
        {
            _bytes = new List<byte>(initialBytes);
        }

        public int Count => _bytes.Count - _position;

        public void Enqueue(IEnumerable<byte> bytes)
        {
            bytes.ThrowIfNull(nameof(bytes));

            _bytes.AddRange(bytes);
        }

        public byte[] Dequeue(int count)
        {
            count.ThrowIfNegative(nameof(count));

            if (count > Count)
            {
                throw new ArgumentException(FormattableString.Invariant($"Cannot dequeue {count} bytes from a ByteQueue that contains only {Count}."), nameof(count));
            }

            byte[] result = new byte[count];
            _bytes.CopyTo(_position, result, 0, count);

            _position += count;

            // Resetting only when the queue is fully drained keeps consumed bytes in memory while
            // any bytes remain unread: after enqueuing 10 and dequeuing 4, the list still holds
            // 10, _position is 4 and Count is 6.
            if (Count == 0)
            {
                Clear();
            }

            return result;
        }

        public byte[] Peek(int count)
        {
            return Peek(0, count);
        }

        public byte[] Peek(int skip, int take)
        {
            skip.ThrowIfNegative(nameof(skip));
            take.ThrowIfNegative(nameof(take));

            // Both skip and take count from the cursor: with Count 6, Peek(2, 4) succeeds and
            // Peek(2, 5) throws.
            if (skip + take > Count)
            {
                throw  new ArgumentException(FormattableString.Invariant($"Cannot skip {skip} and peek {take} bytes from a ByteQueue that contains only {Count}."), nameof(take));
            }

            var result = new byte[take];
            _bytes.CopyTo(_position + skip, result, 0, take);

            return result;
        }

        public void Clear()
        {
            _bytes.Clear();
            _position = 0;
        }
    }
}
