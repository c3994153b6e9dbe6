using System;
using System.IO;
using System.IO.Compression;
using ICSharpCode.SharpZipLib.BZip2;

namespace ProFit.OfficeSystem
{
	/// <summary>Provides extension methods for <see cref="System.IO.Compression" />.</summary>
	public static class DataCompressionExtensions
	{
		/// <summary>Gets a memory stream containing the data of the input stream compressed as an archive containing a single entry.</summary>
		/// <param name="inStream">The data to be compressed.</param>
		/// <param name="singleEntryName">The archive entry name for the input data.</param>
		/// <returns>Returns a memory stream containing the compressed data (seeked to the beginning).</returns>
		public static MemoryStream CompressToSingleEntryZipArchive(this MemoryStream inStream, string singleEntryName)
		{
			// Both streams are rewound so the whole input is copied and the caller can read the
			// result from the start.
			if (inStream == null)
			{
				throw new ArgumentNullException(nameof(inStream));
			}

			inStream.Seek(0, SeekOrigin.Begin);
			MemoryStream memoryStream = new MemoryStream();
			// leaveOpen is true so disposing the archive writes the central directory without
			// closing the returned stream.
			using (ZipArchive archive = new ZipArchive(memoryStream, ZipArchiveMode.Create, true))
			{
				using (Stream entryStream = archive.CreateEntry(singleEntryName).Open())
				{
					inStream.CopyTo(entryStream);
				}
			}
			memoryStream.Flush();
			memoryStream.Seek(0, SeekOrigin.Begin);
			return memoryStream;
		}

		/// <summary>Gets a memory stream containing the uncompressed data for the specified entry in an archive.</summary>
		/// <param name="inStream">The archive data to be decompressed.</param>
		/// <param name="entryName">The name of the entry from which to obtain data.</param>
		/// <returns>Returns a memory stream containing the uncompressed data (seeked to the beginning).</returns>
		public static MemoryStream DecompressZipArchiveEntry(this MemoryStream inStream, string entryName)
		{
			// Unlike the compress methods, this returns null rather than throwing for null input,
			// a missing entry or an unreadable archive.
			if (inStream == null)
			{
				return null;
			}

			inStream.Seek(0, SeekOrigin.Begin);
			MemoryStream memoryStream = new MemoryStream();
			try
			{
				using (ZipArchive archive = new ZipArchive(inStream, ZipArchiveMode.Read))
				{
					ZipArchiveEntry entry = archive.GetEntry(entryName);
					if (entry != null)
					{
						using (Stream entryStream = entry.Open())
						{
							entryStream.CopyTo(memoryStream);
						}
					}
					else
					{
						memoryStream.Close();
						return null;
					}
				}
				memoryStream.Flush();
				memoryStream.Seek(0, SeekOrigin.Begin);
			}
			catch (Exception)
			{
				memoryStream?.Close();
				return null;
			}

			return memoryStream;
		}

		/// <summary>Gets a memory stream containing the bzip2-compressed data of the input stream.</summary>
		/// <param name="inStream">The data to be compressed.</param>
		/// <param name="compressionLevel">The level of compression to be used.</param>
		/// <returns>Returns a memory stream containing the compressed data (seeked to the beginning).</returns>
		public static MemoryStream CompressBZip2(this MemoryStream inStream, int compressionLevel = 9)
		{
			if (inStream == null)
			{
				throw new ArgumentNullException(nameof(inStream));
			}

			var compressedData = new MemoryStream();
			inStream.Seek(0, SeekOrigin.Begin);
			BZip2.Compress(inStream, compressedData, false, compressionLevel);
			compressedData.Seek(0, SeekOrigin.Begin);
			return compressedData;
		}

		/// <summary>Gets a memory stream containing bzip2-decompressed data of the input stream.</summary>
		/// <param name="inStream">The compressed data to be decompressed.</param>
		/// <returns>Returns a memory stream containing the decompressed data (seeked to the beginning).</returns>
		/// <exception cref="InvalidOperationException">Thrown if the input data does not contain bzip2-compressed data.</exception>
		public static MemoryStream DecompressBZip2(this MemoryStream inStream)
		{
			if (inStream == null)
			{
				throw new ArgumentNullException(nameof(inStream));
			}

			var uncompressedData = new MemoryStream();
			// An empty input gives an empty result instead of failing the header check.
			if (inStream.Length == 0)
			{
				return uncompressedData;
			}

			if (!inStream.IsBZip2CompressedData())
			{
				throw new InvalidOperationException(
					$"Input stream does not contain data compressed with bzip2.");
			}

			inStream.Seek(0, SeekOrigin.Begin);
			BZip2.Decompress(inStream, uncompressedData, false);
			uncompressedData.Seek(0, SeekOrigin.Begin);
			return uncompressedData;
		}

		/// <summary>Determines if the source stream contains data compressed with bzip2.</summary>
		/// <param name="memoryStream">The stream to be tested as containing bzip2 data.</param>
		public static bool IsBZip2CompressedData(this MemoryStream memoryStream)
		{
			byte[] data = memoryStream.ToArray();
			// Requires at least five bytes: the "BZh" signature, block size '1' to '9' and the first byte
			// of the block magic or of the end-of-stream magic, so streams of any level are accepted.
			return (data.Length > 4) && (data[0] == (byte) 'B') && (data[1] == (byte) 'Z') && (data[2] == (byte) 'h') &&
			       (data[3] >= (byte) '1') && (data[3] <= (byte) '9') && (data[4] == (byte) '1' || data[4] == 0x17);
		}
	}
}
