/*
 * Computes a 16-bit CRC with polynomial 0x1021, processing bits most significant first through a
 * 256-entry table built in the constructor. The ComputeChecksum overloads keep no state; the
 * byte-array and span forms all end in ComputeChecksum(span, length). ContinueChecksum and
 * FinishChecksum instead build up a running value in instance fields across calls until Reset, so
 * one instance holds one running sum at a time. The ComputeChecksumBytes overloads return the
 * value in host byte order.
 */
using System;
using System.Text;

namespace Zenrovio.DALNOREN.NordicBLE.Communication.Utilities
{
    /// <summary>
    /// <para>This class implements the CRC-CCITT algorithm.</para>
    /// <para>Parameters for the algorithm are given as follows:</para>
    /// <para>Polynomial : x^16 + x^12 + x^5 + 1 (0x1021)</para>
    /// <para>Initial Value : given at construction</para>
    /// <para>Final XOR : 0x0000</para>
    /// <para>Reflected Input : False</para>
    /// <para>Reflected Output : False</para>
    /// </summary>
    public class Crc16Ccitt
    {
        const ushort poly = 0x1021;
        readonly ushort _initialValue;
        public ushort ComputeChecksum(byte[] bytes)
        {
            return this.ComputeChecksum(bytes, bytes.Length);
        }
        /// <summary>
        /// A length shorter than the array checks only that prefix. A longer length throws
        /// IndexOutOfRangeException when indexing past the end.
        /// </summary>
        public ushort ComputeChecksum(byte[] bytes, int length)
        {
            return ComputeChecksum(new ReadOnlySpan<byte>(bytes), length);
        }

        public byte[] ComputeChecksumBytes(ReadOnlySpan<byte> bytes)
        {
            return this.ComputeChecksumBytes(bytes, bytes.Length);
        }
        public byte[] ComputeChecksumBytes(ReadOnlySpan<byte> bytes, int length)
        {
            // BitConverter uses host byte order: on a little-endian machine 0x1234 becomes {0x34,
            // 0x12}.
            return BitConverter.GetBytes(this.ComputeChecksum(bytes, length));
        }

        public ushort ComputeChecksum(ReadOnlySpan<byte> bytes)
        {
            return this.ComputeChecksum(bytes, bytes.Length);
        }

        ushort _intermediateCRC;
        bool startedIntermediate;

        public void ContinueChecksum(ReadOnlySpan<byte> bytes, int length)
        {
            // The first call after construction or Reset starts from the initial value. Later
            // calls continue from the stored value.
            if(!startedIntermediate)
            {
                _intermediateCRC = _initialValue;
                startedIntermediate = true;
            }
            var i = 0;
            while (i < length)
            {
                // The top byte of the CRC XOR the next data byte selects a table entry; the CRC is
                // shifted left 8 bits (the ushort cast drops the overflow) and XORed with it.
                // Example: CRC 0x0000 with byte 0x01 gives table[1] = 0x1021.
                _intermediateCRC = (ushort)((_intermediateCRC << 8) ^ this.table[((_intermediateCRC >> 8) ^ (0xff & bytes[i]))]);
                i++;
            }
        }

        public ushort FinishChecksum(ReadOnlySpan<byte> bytes, int length)
        {
            ContinueChecksum(bytes, length);
            // Does not reset the state. Without a call to Reset, the next ContinueChecksum extends
            // this message's value.
            return _intermediateCRC;
        }

        /// <summary>
        /// Before any ContinueChecksum this returns 0, not the initial value.
        /// </summary>
        public ushort FinishChecksum()
        {
            return _intermediateCRC;
        }
        
        public ushort ComputeChecksum(ReadOnlySpan<byte> bytes, int length)
        {
            ushort crc = this._initialValue;
            int i = 0;
            while (i < length)
            {
                // Same step as ContinueChecksum, but on a local variable, so repeated calls give
                // the same result for the same input.
                crc = (ushort)((crc << 8) ^ (this.table[((byte)(crc >> 8) ^ bytes[i]) & 0xff]));
                i++;
            }
            return crc;
        }

        public byte[] ComputeChecksumBytes(byte[] bytes)
        {
            return this.ComputeChecksumBytes(bytes, bytes.Length);
        }

        public void Reset()
        {
            // The zero stored here is never used as a seed, because clearing the flag makes the
            // next ContinueChecksum reseed from the initial value.
            _intermediateCRC = 0;
            startedIntermediate = false;
        }

        /// <summary>
        /// Entry i is the result of pushing byte i through eight shift-and-XOR rounds of the
        /// polynomial, starting from a zero CRC.
        /// </summary>
        ushort[] table = new ushort[256];

        ushort _dbgLast;

        public Crc16Ccitt(InitialCrcValue initialValue)
        {
            _initialValue = (ushort)initialValue;
            this.CalculateTable();
            _dbgLast = table[table.Length - 1];
        }

        void CalculateTable()
        {
            ushort temp, a;
            for (int i = 0; i < this.table.Length; ++i)
            {
                temp = 0;
                // a holds i in its high byte. Each round tests the top bit of temp XOR a, then
                // shifts temp, XORing in the polynomial when the bit was set.
                a = (ushort)(i << 8);
                for (int j = 0; j < 8; ++j)
                {
                    if (((temp ^ a) & 0x8000) != 0)
                    {
                        temp = (ushort)((temp << 1) ^ poly);
                    }
                    else
                    {
                        temp <<= 1;
                    }
                    a <<= 1;
                }
                this.table[i] = temp;
            }
        }
    }
}
