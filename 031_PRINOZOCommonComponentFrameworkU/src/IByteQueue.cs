using System.Collections.Generic;

namespace PRINOZO.Common.ComponentFramework.Utils
{
    /// <summary>
    /// A first-in first-out queue of bytes, read in blocks.
    /// </summary>
    public interface IByteQueue
    {
        int Count { get; }

        void Enqueue(IEnumerable<byte> bytes);

        byte[] Dequeue(int count);

        byte[] Peek(int count);

        byte[] Peek(int skip, int take);

        void Clear();
    }
}
