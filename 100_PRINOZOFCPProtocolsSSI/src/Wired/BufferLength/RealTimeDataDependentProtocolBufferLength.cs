/*
 * Reports how many protocol buffer bytes are usable. The full size is returned unless real-time
 * data collection is active, and then the real-time buffer length is subtracted. A full size of 0
 * or less is rejected at construction.
 */
using System;
using PRINOZO.FCP.Protocols.BufferLength;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;

namespace PRINOZO.FCP.Protocols.SSI.Wired.BufferLength
{
    public class RealTimeDataDependentProtocolBufferLength : IProtocolBufferLengthTrait
    {
        public readonly int FullBufferSize;
        private readonly IRealTimeDataBufferLengthTrait _realTimeDataBuffer;
        private readonly IRealTimeDataActiveStatus _realTimeStatus;
        public RealTimeDataDependentProtocolBufferLength(int fullBufferSize, IRealTimeDataBufferLengthTrait realTimeDataBufferLength, IRealTimeDataActiveStatus status)
        {
            if (fullBufferSize <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(fullBufferSize));
            }
            FullBufferSize = fullBufferSize;
            _realTimeDataBuffer = realTimeDataBufferLength;
            _realTimeStatus = status;
        }
        public int BufferByteCount
        {
            get
            {
                // Both the status and the real-time length are read on every access, so the result
                // follows the current collection state.
                if (_realTimeStatus.IsRealTimeDataActive)
                {
                    // The size check happens here, not in the constructor, because the real-time
                    // length is read only while collection is active. Equal sizes also fail, since
                    // zero bytes would remain.
                    if (FullBufferSize <= _realTimeDataBuffer.BufferLength)
                    {
                        throw new InvalidOperationException("SSI Buffer Size must be larger than Real Time Data Buffer Size.");
                    }
                    // For example, 521 - 128 leaves 393 bytes.
                    return FullBufferSize - _realTimeDataBuffer.BufferLength;
                }
                return FullBufferSize;
            }
        }
    }
}
