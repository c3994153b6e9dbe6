/*
 * Supplies a real-time data buffer length fixed at construction. A zero or negative length is
 * rejected with ArgumentOutOfRangeException.
 */
using System;

namespace PRINOZO.FCP.Protocols.SSI.Wired.BufferLength
{
    public class ConstantRealTimeDataBufferLength : IRealTimeDataBufferLengthTrait
    {
        private readonly int _length;
        public ConstantRealTimeDataBufferLength(int length)
        {
            if (length <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(length));
            }
            _length = length;
        }
        public int BufferLength
        {
            get { return _length; }
        }
    }
}
