using System;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands
{
    /// <summary>
    ///     An IWriteToBuffer implementation for request payloads which only consist of a collection of bytes, where simple
    ///     array writing is all that is required - default implementations are available for everything else since the
    ///     individual bytes are just written directly
    /// </summary>
    public class ByteRequestPayload : IWriteToBuffer
    {
        /// <summary>
        ///     The data to write to the buffer
        /// </summary>
        private readonly byte[] _payload;

        /// <summary>
        ///     CTor
        /// </summary>
        /// <param name="payload"></param>
        public ByteRequestPayload(byte[] payload)
        {
            // The array is held, not copied, so DataLength and the bytes written always reflect
            // its current contents.
            _payload = payload;
        }

        /// <inheritdoc />
        public int DataLength => _payload.Length;

        /// <inheritdoc />
        public void WriteToBuffer(in Span<byte> buffer)
        {
            // CopyTo throws if the buffer is shorter than the payload. Buffer bytes past the
            // payload are left untouched.
            _payload.AsSpan().CopyTo(buffer);
        }
    }
}
