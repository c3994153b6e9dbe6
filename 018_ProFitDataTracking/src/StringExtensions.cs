/*
 * String helpers for cleaning text and packing it compactly. CompressString gzips the UTF-8 bytes,
 * prefixes them with the original byte length, and Base64-encodes the result; UncompressString
 * reverses those steps.
 */
namespace ProFit.DataTracking;

using System;
using System.IO;
using System.IO.Compression;
using System.Text;

public static class StringExtensions
{
    /// <summary>
    /// Only line feeds are removed, so "a\r\nb" becomes "a\rb".
    /// </summary>
    public static string RemoveNewLineCharacters(this string value)
    {
        return value.Replace("\n", string.Empty);
    }

    public static string RemoveTabCharacters(this string value)
    {
        return value.Replace("\t", string.Empty);
    }

    public static string ReplaceDoubleQuoteWithSingleQuote(this string value)
    {
        return value.Replace("\"", "'");
    }

    public static string CompressString(this string value)
    {
        byte[] inputBytes = Encoding.UTF8.GetBytes(value);
        using (MemoryStream outputStream = new())
        {
            // leaveOpen keeps outputStream usable after disposing the gzip stream, which flushes
            // the compressed trailer.
            using (GZipStream gZipStream = new(outputStream, CompressionMode.Compress, true))
            {
                gZipStream.Write(inputBytes, 0, inputBytes.Length);
            }

            outputStream.Position = 0;
            byte[] outputBytes = new byte[outputStream.Length];
            _ = outputStream.Read(outputBytes, 0, outputBytes.Length);

            byte[] outputbytesWithLength = new byte[outputBytes.Length + 4];
            Buffer.BlockCopy(outputBytes, 0, outputbytesWithLength, 4, outputBytes.Length);
            // The 4-byte length prefix uses BitConverter byte order; "héllo" is 6 UTF-8 bytes, so
            // the prefix stores 6.
            Buffer.BlockCopy(BitConverter.GetBytes(inputBytes.Length), 0, outputbytesWithLength, 0, 4);

            return Convert.ToBase64String(outputbytesWithLength);
        }
    }

    public static string UncompressString(this string value)
    {
        byte[] inputBytes = Convert.FromBase64String(value);
        using (MemoryStream outputStream = new())
        {
            // The prefix sizes the output buffer, so decompression stops after exactly that many
            // bytes.
            int outputLength = BitConverter.ToInt32(inputBytes, 0);
            outputStream.Write(inputBytes, 4, inputBytes.Length - 4);
            byte[] outputBytes = new byte[outputLength];
            outputStream.Position = 0;
            using (GZipStream gZipStream = new(outputStream, CompressionMode.Decompress))
            {
                int totalRead = 0;
                int read;
                // Read may return fewer bytes than asked for, so the loop continues until the
                // buffer is full or the stream ends.
                while (totalRead < outputBytes.Length && (read = gZipStream.Read(outputBytes, totalRead, outputBytes.Length - totalRead)) > 0)
                {
                    totalRead += read;
                }
            }

            return Encoding.UTF8.GetString(outputBytes);
        }
    }
}
