/*
 * Produces random byte arrays from the cryptographic RandomNumberGenerator. With ascii set, each
 * byte is drawn from 0 to 127 so it stays within the 7-bit ASCII range. Otherwise every byte can
 * take any of 256 values, and a length of zero returns an empty array.
 */
using System.Security.Cryptography;

namespace ProFit.Application.TechnicalToolbox
{
    static class BleBisRecordHelper
    {
        /// <summary>
        /// Generates a random byte array
        /// </summary>
        public static byte[] GenerateRandomByteArray(int length, bool ascii = false)
        {
            if (ascii)
            {
                byte[] toReturn = new byte[length];
                for (int i = 0; i < length; i++)
                {
                    var next = RandomNumberGenerator.GetInt32(0, 128);
                    toReturn[i] = (byte)(next % 128);
                }
                return toReturn;
            }
            else
            {
                var bytes = new byte[length];
                RandomNumberGenerator.Fill(bytes);
                return bytes;
            }
        }
    }
}
