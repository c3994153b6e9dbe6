/*
 * Splits a 16-bit value into its upper and lower bytes: 0x1234 gives 0x12 and 0x34.
 */
namespace PRINOZO.Common.Extensions.System
{
    public static class Int16Extensions
    {
        public static byte HighByte(this short n)
        {
            return (byte)(n >> 8);
        }

        public static byte LowByte(this short n)
        {
            return (byte)(n & 0xFF);
        }
    }
}
