/*
 * Zips a directory and unzips an archive with System.IO.Compression.ZipFile.
 */
using System;
using System.IO;
using System.IO.Compression;

using PRINOZO.Common.Extensions.System;

namespace PRINOZO.Common.Serialization
{
	public class FileCompressionService : IFileCompressionService
	{
		private static FileCompressionService _common;

		public static IFileCompressionService Common { get { return ThreadSafe.LazyInit(ref _common); } }

		public void CompressDirectoryTo(string sourceDirectoryName, string destinationArchiveFileName, bool includeBaseDirectory)
		{
			// When includeBaseDirectory is true, every entry path starts with the source folder's
			// name.
			ZipFile.CreateFromDirectory(sourceDirectoryName, destinationArchiveFileName, CompressionLevel.Optimal, includeBaseDirectory);
		}

		/// <summary>
		/// Extraction flattens the archive: each entry is written under its file name alone, so
		/// docs/a.txt and img/a.txt both become destination/a.txt, and the later entry overwrites
		/// the earlier one. Entries with an empty name are folder entries and are skipped.
		/// </summary>
		public void ExtractToDirectory(string source, string destination)
		{
			using (var archive = ZipFile.OpenRead(source))
			{
				if (!Directory.Exists(destination))
					Directory.CreateDirectory(destination);

				foreach (var entry in archive.Entries)
				{
					if (String.IsNullOrEmpty(entry.Name))
						continue;

					var fileName = Path.Combine(destination, entry.Name);
					entry.ExtractToFile(fileName, true);
				}
			}
		}
	}
}
