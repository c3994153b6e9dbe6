using System.IO;
using System.IO.Compression;
using System.Text;

namespace ProFit.Application.Main.Automation
{
    /// <summary>
    /// Packs the JSON replies of the automation service: the UTF-8 text, gzip-compressed.
    /// </summary>
    internal static class CompressionHelper
    {
        public static byte[] CompressString(string value)
        {
            byte[] inputBytes = Encoding.UTF8.GetBytes(value);
            using (MemoryStream outputStream = new())
            {
                using (GZipStream gZipStream = new(outputStream, CompressionMode.Compress, true))
                {
                    gZipStream.Write(inputBytes, 0, inputBytes.Length);
                }

                return outputStream.ToArray();
            }
        }
    }
}
