using System;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.FCP.Protocols
{
    /// <summary>
    /// Contains a set of status flags that can be checked and updated via direct indexed access or using
    /// methods provided by the Status class. This buffer is copied in and out of the Status class when its methods are
    /// invoked, maintaining the portability of the Status class. If direct indexed access is used to modify individual
    /// fields outside of a call, the calling code is responsible for copying the buffer to the target device.
    /// </summary>
    public class StatusBuffer : IStatusBuffer
    {
        /// <summary>
        /// This is replaced, not copied into, by SetBufferState. A reference obtained earlier from
        /// BufferState keeps showing the old contents after a replacement.
        /// </summary>
        private byte[] _bufferState;

        /// <summary>
        /// Initializes a new <see cref="StatusBuffer" /> using the supplied byte buffer as the internal buffer.
        /// </summary>
        /// <param name="initialState">The buffer used as the inernal buffer.</param>
        public StatusBuffer(byte[] initialState)
        {
            if (initialState is null)
            {
                throw new ArgumentNullException(nameof(initialState));
            }

            // The caller's array is kept without copying. Later writes through either reference
            // are visible to both.
            _bufferState = initialState;
        }

        /// <summary>
        /// Initializes a new, empty <see cref="StatusBuffer" /> with the specified size.
        /// </summary>
        /// <param name="sizeInBytes">
        /// The size of the buffer in bytes. The content of the buffer is initialized with zero bytes.
        /// </param>
        public StatusBuffer(int sizeInBytes)
        {
            // Zero is allowed and yields an empty buffer. With an empty buffer, SetBufferState
            // then accepts only empty input.
            if (sizeInBytes < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(sizeInBytes), sizeInBytes, "Buffer size must be greater than or equal to 0");
            }

            _bufferState = new byte[sizeInBytes];
        }

        /// <summary>
        /// The current state of the buffer as an array.
        /// </summary>
        public IReadOnlyList<byte> BufferState => _bufferState;

        /// <summary>
        /// The length of the buffer in bytes.
        /// </summary>
        public int Length => _bufferState.Length;

        /// <summary>
        /// Gets or sets the value of an individual byte within the buffer. When set, the value of each byte
        /// must be in the range 0-255.
        /// </summary>
        /// <param name="index">Zero-based byte index.</param>
        /// <returns>Value of the byte at the specified index.</returns>
        public byte this[int index]
        {
            // Out-of-range indexes throw IndexOutOfRangeException from the array access.
            get { return _bufferState[index]; }
            set { _bufferState[index] = value; }
        }

        /// <summary>
        /// Copies the contents of the specified collection into the internal buffer. Depending on the
        /// implementation of this interface, it may be required that the buffer is the same size.
        /// </summary>
        /// <param name="newState">The collection whose elements are used to replace this buffer's contents.</param>
        public void SetBufferState(IEnumerable<byte> newState)
        {
            if (newState is null)
            {
                throw new ArgumentNullException(nameof(newState));
            }

            // The input is materialised once, so a lazy sequence is enumerated a single time. Its
            // length is checked afterwards.
            var newBufferState = newState.ToArray();

            // Length is fixed after construction. For example, an 8-byte buffer rejects a 7-byte
            // or 9-byte state and leaves the current contents untouched.
            if (newBufferState.Length != Length)
            {
                throw new ArgumentOutOfRangeException(nameof(newState), newBufferState.Length, "Buffer size must be " + Length.ToString() + " bytes.");
            }

            _bufferState = newBufferState;
        }
    }
}
