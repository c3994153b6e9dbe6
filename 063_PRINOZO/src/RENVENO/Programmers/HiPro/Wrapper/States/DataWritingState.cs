/*
 * Adds output-buffer writing for the states built on it. SetOutputData copies a slice of up to
 * MaxReadLength bytes and passes it to SetOutputBitStream in chunks of at most MaxBlockLength
 * bytes. Each chunk is described by a Bitstream that points at a pinned copy and places it at its
 * bit offset. A Bitstream supplied through the constructor replaces the computed one for every
 * chunk.
 */
using System;
using System.Globalization;

namespace PRINOZO.RENVENO.Programmers.HiPro.Wrapper.States
{
    internal abstract class DataWritingState : HiProWrapperState
    {
        /// <summary>
        /// When set, it is used for every call instead of a Bitstream built from the arguments, so
        /// its size, start bit and data pointer apply unchanged.
        /// </summary>
        private Bitstream? _bitstreamOverride;

        protected DataWritingState()
        {
        }

        protected DataWritingState(HiProWrapper wrapper, Bitstream bitstreamOverride) : base(wrapper)
        {
            _bitstreamOverride = bitstreamOverride;
        }

        protected DataWritingState(HiProWrapper wrapper) : base(wrapper)
        {
        }

        protected unsafe bool SetOutputBitStream(byte[] data, int offset = 0, int length = 0)
        {
            if(data == null)
                throw new ArgumentNullException(nameof(data));
            if(offset < 0)
                throw new ArgumentOutOfRangeException(nameof(offset), "Index must be a non-negative integer.");

            // Zero means the whole array's length, not the rest after offset.
            if(length == 0)
                length = data.Length;

            if(length < 1)
                throw new ArgumentOutOfRangeException(nameof(length), "Length must be a positive integer.");
            if(length > HiProWrapper.MaxBlockLength)
                throw new ArgumentOutOfRangeException(nameof(length), string.Format(CultureInfo.InvariantCulture, "Maximum length exceeded.  Actual: {0}, Maximum: {1}.", length, HiProWrapper.MaxBlockLength));

            // The bytes come from data[offset..], and ClockStartBit puts them at the same offset in
            // the programmer's output buffer.
            byte[] buffer = new byte[length];
            Buffer.BlockCopy(data, offset, buffer, 0, length);

            // The buffer is pinned only inside this block, so the API call that reads DataBlock
            // has to stay within it.
            fixed(byte* ptr = buffer)
            {
                var bitstream = _bitstreamOverride ?? new Bitstream()
                {
                    BlockSize = (ushort)(length * 8),
                    ClockDivider = 0,
                    ClockStartBit = (ushort)(offset * 8),
                    OutPutSelect = 0,
                    RepeatCount = 1,
                    DataBlock = ptr
                };

                return HiProApi.SetOutputBitStream(ref bitstream);
            }
        }

        protected bool SetOutputData(byte[] data, int offset = 0, int length = 0)
        {
            if(data == null)
                throw new ArgumentNullException(nameof(data));
            if(offset < 0)
                throw new ArgumentOutOfRangeException(nameof(offset), "Index must be a non-negative integer.");

            if(length == 0)
                length = data.Length;

            if(length < 1)
                throw new ArgumentOutOfRangeException(nameof(length), "Length must be a positive integer.");
            if(length > HiProWrapper.MaxReadLength)
                throw new ArgumentOutOfRangeException(nameof(length), string.Format(CultureInfo.InvariantCulture, "Maximum length exceeded.  Actual: {0}, Maximum: {1}.", length, HiProWrapper.MaxReadLength));

            // The slice from offset is taken first, so its blocks fill the output buffer from its
            // start.
            var slice = new byte[length];
            Buffer.BlockCopy(data, offset, slice, 0, length);
            var remaining = length;
            var index = 0;

            while(remaining > 0)
            {
                // For 1000 bytes this gives chunks of 400, 400 and 200 at indices 0, 400 and 800.
                // The first false result returns false, and the chunks already sent stay sent.
                var lengthToWrite = Math.Min(remaining, HiProWrapper.MaxBlockLength);

                if(!SetOutputBitStream(slice, index, lengthToWrite))
                    return false;

                remaining -= lengthToWrite;
                index += lengthToWrite;
            }

            return true;
        }
    }
}
