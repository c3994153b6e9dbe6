/*
 * Turns byte arrays into Bitstream blocks for the HiPro API and reads input data back, for states
 * that move data over I2C. SetOutputData checks a write of up to 1500 bytes and splits it into
 * blocks of at most 400 bytes. It sends each block through SetOutputBitStream, which copies the
 * block, pins it and describes it in bit counts. GetInputData fills a pinned buffer from the
 * programmer's input.
 */
using PRINOZO.Common.ComponentFramework.Data;
using System;
using System.Globalization;

namespace PRINOZO.FCP.Programmers.HiPro.Wrapper.States
{
    internal abstract class DataWritingState : HiProWrapperState
    {
        /// <summary>
        /// When set, SetOutputBitStream sends this whole struct, including its data pointer,
        /// instead of one built from the data.
        /// </summary>
        private Bitstream? _bitstreamOverride;

        protected DataWritingState()
        {
        }

        protected DataWritingState(HiProWrapper wrapper, Bitstream bitstreamOverride)
            : base(wrapper)
        {
            _bitstreamOverride = bitstreamOverride;
        }

        protected DataWritingState(HiProWrapper wrapper)
            : base(wrapper)
        {
        }

        protected bool SetOutputBitStream(byte[] data, int offset = 0, int length = 0)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            if (offset < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(offset), "Index must be a non-negative integer.");
            }

            // A length of zero means the whole array, not the rest after the offset.
            // Buffer.BlockCopy throws if offset plus length runs past the end.
            if (length == 0)
            {
                length = data.Length;
            }

            if (length < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(length), "Length must be a positive integer.");
            }

            if (length > HiProWrapper.MaxBlockLength)
            {
                throw new ArgumentOutOfRangeException(nameof(length), string.Format(CultureInfo.InvariantCulture, "Maximum length exceeded.  Actual: {0}, Maximum: {1}.", length, HiProWrapper.MaxBlockLength));
            }

            var dataBlock = new byte[length];
            Buffer.BlockCopy(data, offset, dataBlock, 0, length);

            // fixed pins the copy so its address stays valid for the API call, which happens
            // inside the block.
            unsafe
            {
                fixed (byte* pDataBlock = dataBlock)
                {
                    Bitstream bitStream;
                    if (_bitstreamOverride.HasValue)
                    {
                        bitStream = _bitstreamOverride.Value;
                    }
                    else
                    {
                        // Sizes are in bits: 200 bytes at offset 400 give BlockSize 1600 and
                        // ClockStartBit 3200.
                        bitStream = new Bitstream
                        {
                            BlockSize = (ushort)(length * 8),
                            ClockDivider = 0,
                            ClockStartBit = (ushort)(offset * 8),
                            OutPutSelect = 0,
                            RepeatCount = 1,
                            DataBlock = pDataBlock
                        };
                    }

                    return HiProApi.SetOutputBitStream(ref bitStream);
                }
            }
        }

        protected bool SetOutputData(byte[] data, int offset = 0, int length = 0)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            if (offset < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(offset), "Index must be a non-negative integer.");
            }

            if (length == 0)
            {
                length = data.Length;
            }

            if (length < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(length), "Length must be a positive integer.");
            }

            // The whole write is capped at 1500 bytes, while each block below is capped at 400.
            if (length > HiProWrapper.MaxWriteLength)
            {
                throw new ArgumentOutOfRangeException(nameof(length), string.Format(CultureInfo.InvariantCulture, "Maximum length exceeded.  Actual: {0}, Maximum: {1}.", length, HiProWrapper.MaxWriteLength));
            }

            // The slice from offset is taken first, because each block's start bit is its place
            // in the programmer's output buffer, which StartIICWrite clocks out from bit zero.
            var slice = new byte[length];
            Buffer.BlockCopy(data, offset, slice, 0, length);

            int bytesRemaining = length;
            int currentOffset = 0;

            // For example, 1000 bytes go out as blocks of 400, 400 and 200 at slice offsets 0, 400
            // and 800. The first failing block returns false, and later blocks are not sent.
            while (bytesRemaining > 0)
            {
                int size = Math.Min(bytesRemaining, HiProWrapper.MaxBlockLength);
                if (!SetOutputBitStream(slice, currentOffset, size))
                {
                    return false;
                }
                bytesRemaining -= size;
                currentOffset += size;
            }

            return true;
        }

        /// <summary>
        /// Reads the bytes the last IIC read left in the programmer's input buffer.
        /// </summary>
        protected byte[] GetInputData(ushort length)
        {
            var data = new byte[length];
            unsafe
            {
                fixed (byte* pData = data)
                {
                    // Only the size and repeat count are set; the API fills the pinned array,
                    // which is returned after the fixed block ends.
                    var bitStream = new Bitstream
                    {
                        BlockSize = (ushort)(length * 8),
                        RepeatCount = 1,
                        DataBlock = pData
                    };

                    if (!HiProApi.GetInputData(ref bitStream, length))
                    {
                        // The failure message names Context.ActiveChannel as the side.
                        throw CreateHiProException("Failed to get input data on side {0}.", Context.ActiveChannel);
                    }
                }
            }

            return data;
        }
    }
}
