namespace PRINOZO.Common.Extensions.System
{
    public static class UInt16Extensions
    {
        /// <summary>
        /// The most significant byte, e.g. 0x1234 gives 0x12.
        /// </summary>
        public static byte HighByte(this ushort n)
        {
            return (byte)(n >> 8);
        }

        /// <summary>
        /// The least significant byte, e.g. 0x1234 gives 0x34.
        /// </summary>
        public static byte LowByte(this ushort n)
        {
            return (byte)(n & 0xFF);
        }
    }
}
