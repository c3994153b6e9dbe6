/*
 * Detects a compressed payload by comparing the first five bytes of the whole stream against a
 * fixed signature for each format.
 */
using System.IO;
using System.Linq;

namespace ProFit.OfficeSystem
{
    internal static class MemoryStreamExtensions
    {
        public static bool IsZipCompressed(this MemoryStream memoryStream)
        {
            // ToArray copies the entire buffer regardless of Position, and streams shorter than
            // five bytes never match.
            byte[] byteArray = memoryStream.ToArray();

            return byteArray.Length > 4 && byteArray[0] == 0x50 && byteArray[1] == 0x4B && byteArray[2] == 0x03 && byteArray[3] == 0x04 && byteArray[4] == 0x14;
        }

        public static bool IsBZip2Compressed(this MemoryStream memoryStream)
        {
            byte[] byteArray = memoryStream.ToArray();

            return byteArray.Length > 4 && byteArray[0] == 0x42 && byteArray[1] == 0x5A && byteArray[2] == 0x68 && byteArray[3] == 0x39 && byteArray[4] == 0x31;
        }
    }
}
