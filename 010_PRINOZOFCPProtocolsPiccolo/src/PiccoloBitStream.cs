using System;
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo
{
    /// <summary>
    /// Base of the Piccolo LPI request bit streams. Writes the request tree (contexts, groups, parameters,
    /// elements) into a backing <see cref="IBitStream"/> in the layout that <see cref="LpiBitstreamDecoder"/>
    /// reads: each level starts with its first index + 1 (0 means "all"), each run of consecutive indices
    /// carries its length - 1, runs are separated by the gap to the next index, and a 0 ends the level.
    /// Every number is a variable length code: n one bits, a zero bit, then n bits, for (2^n - 1) + those bits.
    /// </summary>
    public abstract class PiccoloBitStream : IBitStream
    {
        protected readonly IBitStream _stream;

        protected PiccoloBitStream()
            : this(new BitStream())
        {
        }

        protected PiccoloBitStream(IBitStream bitStream)
        {
            _stream = bitStream;
        }

        public IReadOnlyList<byte> Stream => _stream.Stream;

        public void AppendBits(uint bitValues, int bitCount) => _stream.AppendBits(bitValues, bitCount);

        public void AppendBits(byte[] sourceBitValues, int sourceStartBitIndex, int bitCount) =>
            _stream.AppendBits(sourceBitValues, sourceStartBitIndex, bitCount);

        /// <summary>Appends the eight bits of a byte, such as the command code in front of a request.</summary>
        public void AppendByte(byte value) => _stream.AppendBits(new[] { value }, 0, 8);

        /// <summary>
        /// Sets the count of the first entry of each run of consecutive indices to the run's length and
        /// clears the others, at every level of the tree.
        /// </summary>
        protected static void CalculateRequestCounts(IList<ProtocolContextRequest> contextRequests)
        {
            CountRuns(contextRequests, c => c.Index, (c, n) => new ProtocolContextRequest(c, n));
            foreach (var context in contextRequests)
            {
                CountRuns(context.Groups, g => g.Index, (g, n) => new ProtocolGroupRequest(g, n));
                foreach (var group in context.Groups)
                {
                    CountRuns(group.Parameters, p => p.Index, (p, n) => new ProtocolParameterRequest(p, n));
                    foreach (var parameter in group.Parameters)
                    {
                        CountRuns(parameter.Elements, e => e.Index, (e, n) => new ProtocolElementRequest(e, n));
                    }
                }
            }
        }

        private static void CountRuns<T>(IList<T> requests, Func<T, ushort> index, Func<T, ushort, T> withCount)
        {
            for (int start = 0; start < requests.Count;)
            {
                int end = start + 1;
                while (end < requests.Count && index(requests[end]) - 1 == index(requests[end - 1]))
                {
                    end++;
                }

                requests[start] = withCount(requests[start], (ushort)(end - start));
                for (int i = start + 1; i < end; i++)
                {
                    requests[i] = withCount(requests[i], 0);
                }

                start = end;
            }
        }

        protected void EncodeAndAppendInitialIndex(int index) => AppendVlc((uint)index + 1);

        /// <summary>The gap from the index after the previous one; 0 is left to end the level.</summary>
        protected void EncodeAndAppendIndexIncrement(int index, int previousIndex) => AppendVlc((uint)(index - previousIndex - 1));

        protected void EncodeAndAppendCount(int count) => AppendVlc((uint)(count - 1));

        protected void AppendAllBit() => AppendVlc(0);

        protected void AppendDoneBit() => AppendVlc(0);

        private void AppendVlc(uint value)
        {
            int n = 0;
            while (((ulong)value + 1) >> (n + 1) != 0)
            {
                n++;
            }

            ulong suffix = (ulong)value + 1 - (1UL << n);
            ulong code = (((1UL << n) - 1) << (n + 1)) | suffix;
            int bitCount = 2 * n + 1;
            byte[] bytes = BitConverter.GetBytes(code << (64 - bitCount));
            Array.Reverse(bytes);
            _stream.AppendBits(bytes, 0, bitCount);
        }
    }
}
