/*
 * A read-only view of one block of audio passed in from native code: a pointer to the sample
 * buffer plus the sample format and the block size.
 */
using System;

namespace OpenTok
{
    public struct AudioData
    {
        /// <summary>
        /// Field order and types set the struct's sequential layout as marshaled from native code,
        /// so reordering or retyping any field changes what gets read.
        /// </summary>
        private IntPtr sample_buffer;
        private int bits_per_sample;
        private int sample_rate;
        private UIntPtr number_of_channels;
        private UIntPtr number_of_samples;

        public IntPtr SampleBuffer
        {
            get {
                return sample_buffer;
            }
        }

        public int BitsPerSample
        {
            get {
                return bits_per_sample;
            }
        }

        public int SampleRate
        {
            get {
                return sample_rate;
            }
        }

        public UIntPtr NumberOfChannels
        {
            get {
                return number_of_channels;
            }
        }

        public UIntPtr NumberOfSamples
        {
            get {
                return number_of_samples;
            }
        }
    }
}
