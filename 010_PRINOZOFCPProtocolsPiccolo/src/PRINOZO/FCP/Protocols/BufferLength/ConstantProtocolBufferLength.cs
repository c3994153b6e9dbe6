/*
 * Reports a fixed buffer byte count. The constructor rejects zero or negative counts, so
 * BufferByteCount is always a positive value set once.
 */
using System;

namespace PRINOZO.FCP.Protocols.BufferLength {
    public class ConstantProtocolBufferLength : IProtocolBufferLengthTrait {
        private readonly int _byteCount;

        public ConstantProtocolBufferLength(int byteCount) {
            if (byteCount <= 0)
                throw new ArgumentOutOfRangeException(nameof(byteCount));
            _byteCount = byteCount;
        }

        public int BufferByteCount {
            get { return _byteCount; }
        }
    }
}
