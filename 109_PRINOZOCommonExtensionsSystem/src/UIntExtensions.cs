namespace PRINOZO.Common.Extensions.System
{
    public static class UIntExtensions
    {
        /// <summary>
        /// The low wordSize bytes of the value, most significant first; e.g. 0x01020304 with word
        /// size 3 gives 02 03 04.
        /// </summary>
        public static byte[] ToBigEndianBytes(this uint value, int wordSize = 4)
        {
            var bytes = new byte[wordSize];
            for (int i = wordSize - 1; i >= 0; i--)
            {
                bytes[i] = (byte)value;
                value >>= 8;
            }

            return bytes;
        }
    }
}
