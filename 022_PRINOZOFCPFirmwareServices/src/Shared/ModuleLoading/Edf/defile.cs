/*
 * Turns hex text into a byte array and back. Parse accepts whitespace-separated hex tokens, with
 * or without 0x prefixes. WriteToStreamAsync emits one two-digit uppercase hex byte per line, so
 * its output parses back to the same bytes. ParseFile and ParseFromStreamAsync only obtain the
 * text and hand it to Parse.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.Encryption;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.FirmwareServices.Shared.ModuleLoading.Edf
{
    public static class DeFile
    {
        public static byte[] Parse(string fileContents)
        {
            // A null separator array splits on any whitespace, so "0x1A 0x2B\n3C" yields the
            // tokens 1A, 2B and 3C.
            var hexLines = fileContents.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)
                .Select(line => line.Replace("0x", "").Replace("0X", "").Replace(" ", "")).ToList();

            var total = new List<byte>(hexLines.Count);
            var size = 0;

            foreach (var hexLine in hexLines)
            {
                // Each token adds its length halved, rounded down, so a token like ABC adds only
                // 1.
                size += hexLine.Length / 2;
                total.AddRange(hexLine.GetBytesFromHexString());
            }

            return total.ToArray(size);
        }

        public static byte[] ParseFile(string deFilePath)
        {
            var fileContents = DataEncryptor.DecryptToString(deFilePath);

            return Parse(fileContents);
        }

        public static async Task WriteToStreamAsync(Stream stream, byte[] buffer)
        {
            // Disposing the writer also closes the caller's stream, so the stream cannot be
            // written again after this call.
            using (var sw = new StreamWriter(stream))
            {
                foreach (var value in buffer)
                {
                    await sw.WriteLineAsync(value.ToString("X2", CultureInfo.InvariantCulture)).ConfigureAwait(false);
                }
            }
        }

        public static async Task<byte[]> ParseFromStreamAsync(Stream stream)
        {
            using (var sr = new StreamReader(stream))
            {
                string hexFileContents = await sr.ReadToEndAsync().ConfigureAwait(false);

                return Parse(hexFileContents);
            }
        }
    }
}
