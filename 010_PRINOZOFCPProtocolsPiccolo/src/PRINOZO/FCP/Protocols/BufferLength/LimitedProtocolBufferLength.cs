/*
 * Caps another buffer length trait: BufferByteCount returns the smaller of Limit and the wrapped
 * trait's count, read again on each access. For example, a limit of 64 over a wrapped count of 256
 * gives 64, and over 32 gives 32.
 */
using System;

namespace PRINOZO.FCP.Protocols.BufferLength {
    public class LimitedProtocolBufferLength : IProtocolBufferLengthTrait {
        public readonly int Limit;
        private readonly IProtocolBufferLengthTrait _wrappedBuffer;

        public LimitedProtocolBufferLength(IProtocolBufferLengthTrait wrappedBuffer, int limit) {
            if (limit <= 0)
                throw new ArgumentOutOfRangeException(nameof(limit));

            _wrappedBuffer = wrappedBuffer;
            Limit = limit;
        }

        public int BufferByteCount {
            get { return Math.Min(Limit, _wrappedBuffer.BufferByteCount); }
        }
    }
}
