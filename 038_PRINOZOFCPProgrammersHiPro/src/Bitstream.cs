/*
 * Holds the 12-byte block that is passed by reference to SetOutputBitStream and GetInputData. Each
 * field sits at an explicit byte offset with no padding, so the ushort fields start at odd
 * offsets.
 */
using System.Runtime.InteropServices;

namespace PRINOZO.FCP.Programmers.HiPro
{
    [StructLayout(LayoutKind.Explicit, Size = 12)]
    internal struct Bitstream
    {
        [FieldOffset(0)]
        [MarshalAs(UnmanagedType.U1)]
        public byte OutPutSelect;
        [FieldOffset(1)]
        [MarshalAs(UnmanagedType.U2)]
        public ushort ClockStartBit;
        [FieldOffset(3)]
        [MarshalAs(UnmanagedType.U2)]
        public ushort RepeatCount;
        [FieldOffset(5)]
        [MarshalAs(UnmanagedType.U1)]
        public byte ClockDivider;
        [FieldOffset(6)]
        [MarshalAs(UnmanagedType.U2)]
        public ushort BlockSize;
        /// <summary>
        /// Points at the unmanaged data the block describes. It is the only field that needs unsafe
        /// code.
        /// </summary>
        [FieldOffset(8)]
        public unsafe byte* DataBlock;
    }
}
