/*
 * Wraps System.IO file and directory calls behind IDirectoryService, so callers reach the file
 * system through one shared instance, Common, or through a substitute passed in. Most members pass
 * straight through to Directory, File, Path or FileInfo. The move, copy and delete routines are
 * built from this class's own DirectoryExists, EnumerateFiles, EnumerateDirectories and
 * EnsureDirectoryExists, and each call handles one directory level before recursing. The async
 * versions check the cancellation token between files and subdirectories, so a cancelled run
 * leaves the tree partly processed. DirectoryServiceExtensions adds lookups that also accept an
 * encrypted copy of a file carrying an .enc suffix.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using PRINOZO.Common.Extensions.System;

namespace PRINOZO.Common.Serialization
{
	public class DirectoryService : IDirectoryService
	{
		private static DirectoryService _common;

		/// <summary>
		/// Returns the instance that ThreadSafe.LazyInit keeps in _common; the serializer and
		/// download extensions fall back to it when no directory service is passed.
		/// </summary>
		public static IDirectoryService Common { get { return ThreadSafe.LazyInit(ref _common); } }

		#region Directory Services

		public IEnumerable<string> GetFiles(string path, string pattern, bool searchSubdirectories = false)
		{
			var searchOption = searchSubdirectories ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
			return Directory.GetFiles(path, pattern, searchOption);
		}

		public IEnumerable<string> EnumerateFiles(string path, string pattern = null, bool searchSubdirectories = false)
		{
			// With no pattern only the top level is listed, so searchSubdirectories has no effect
			// in that case.
			if (pattern == null)
				return Directory.EnumerateFiles(path);

			var searchOption = searchSubdirectories ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
			return Directory.EnumerateFiles(path, pattern, searchOption);
		}

		/// <summary>
		/// An input that ends with extension (ignoring case) is yielded as a file without checking
		/// that it exists; any other input is treated as a directory, and only its top-level files
		/// are filtered. Path.GetExtension keeps the leading dot and the directory branch compares
		/// exactly, so extension must look like ".json" with matching case. Nothing is read until
		/// the result is enumerated.
		/// </summary>
		public IEnumerable<string> EnumerateFilesWithExtension(IEnumerable<string> inputPaths, string extension)
		{
			foreach(var path in inputPaths)
			{
				if(path.EndsWith(extension, StringComparison.OrdinalIgnoreCase))
				{
					yield return path;
				}
				else
				{
					foreach(var result in (Directory.EnumerateFiles(path).Where(p => Path.GetExtension(p) == extension)))
					{
						yield return result;
					}
				}
			}
		}

		public IEnumerable<string> EnumerateDirectories(string path, string pattern = null, bool searchSubdirectories = false)
		{
			// As in EnumerateFiles, a null pattern lists only direct children and ignores
			// searchSubdirectories.
			if (pattern == null)
				return Directory.EnumerateDirectories(path);

			var searchOption = searchSubdirectories ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
			return Directory.EnumerateDirectories(path, pattern, searchOption);
		}

		/// <summary>
		/// Path.Combine returns filename unchanged when it is rooted, so an absolute filename makes
		/// path irrelevant.
		/// </summary>
		public string MakeFilenameRelativeToPath(string path, string filename)
		{
			return Path.Combine(path, filename);
		}

		/// <summary>
		/// Looks for a child directory named parentName in the start directory and then in each
		/// ancestor. Starting at /a/b/c with "x", it tries /a/b/c/x, /a/b/x, /a/x and /x, and
		/// returns null if none exists.
		/// </summary>
		public string FindParentDirectoryWithName(string currentDirectoryPath, string parentName)
		{
			var currentDirectory = new DirectoryInfo(currentDirectoryPath);
			DirectoryInfo result;
			do
			{
				// parentName is a search pattern, so wildcards also match; the first match is
				// taken.
				result = currentDirectory.GetDirectories(parentName).FirstOrDefault();
				if (result != null) break;
				currentDirectory = currentDirectory.Parent;
			} while (currentDirectory != null);

			return result?.FullName;
		}

		/// <summary>
		/// A file yields its containing directory and a directory yields its parent. For a root
		/// directory Directory.GetParent returns null, and so does this method. A path that is
		/// neither an existing file nor an existing directory throws.
		/// </summary>
		public string GetParentDirectory(string path)
		{
			if (String.IsNullOrWhiteSpace(path))
				throw new ArgumentException("Path cannot be null, empty, or whitespace.", nameof(path));

			if (FileExists(path))
				return new FileInfo(path).Directory?.FullName;

			if (DirectoryExists(path))
				return Directory.GetParent(path)?.FullName;

			throw new ArgumentException("The given path does not correspond with an existing file or directory.", nameof(path));
		}

		/// <summary>
		/// DirectoryInfo.Create builds every missing intermediate directory; an existing directory
		/// is left as it is.
		/// </summary>
		public void EnsureDirectoryExists(string path)
		{
			if (String.IsNullOrWhiteSpace(path))
				throw new ArgumentException("The specified filename is invalid.", nameof(path));

			var directory = new DirectoryInfo(path);
			if (directory == null)
				throw new ArgumentException("The specified filename is a root path or is invalid.", nameof(path));

			if (!directory.Exists)
				directory.Create();
		}

		/// <summary>
		/// Returns only the last path segment. For an existing file C:\a\b\f.txt the result is "b";
		/// for a directory path C:\a\b it is also "b".
		/// </summary>
		public string GetDirectoryName(string path)
		{
			if(FileExists(path))
				return Path.GetFileName(Path.GetDirectoryName(path));

			var directory = new DirectoryInfo(path);
			return directory.Name;
		}

		/// <summary>
		/// A path that is not an existing file goes through DirectoryInfo.FullName, which resolves
		/// a relative path against the current directory; that directory need not exist.
		/// </summary>
		public string GetFullDirectoryPath(string path)
		{
			if (FileExists(path))
				return Path.GetDirectoryName(path);

			var directory = new DirectoryInfo(path);
			return directory.FullName;
		}

		public bool DirectoryExists(string path)
		{
			return Directory.Exists(path);
		}

		public void SetCurrentDirectory(string path)
		{
			Directory.SetCurrentDirectory(path);
		}

		public string GetCurrentDirectory()
		{
			return Directory.GetCurrentDirectory();
		}

		/// <summary>
		/// An existing destination and everything in it is deleted first, because Directory.Move
		/// fails when the target already exists. Directory.Move also cannot cross volumes.
		/// </summary>
		public void MoveDirectory(string source, string destination)
		{
			if(DirectoryExists(destination))
				Directory.Delete(destination, true);

			Directory.Move(source, destination);
		}

		/// <summary>
		/// Moves source inside destination rather than onto it: source C:\a\b with destination D:\x
		/// ends up as D:\x\b. Subdirectories go first, then files, then the emptied source is
		/// removed. Copying by stream lets this work across volumes.
		/// </summary>
		public async Task MoveDirectoryAsync(string source, string destination, CancellationToken cancellationToken = default(CancellationToken))
		{
			if (!DirectoryExists(source))
				throw new DirectoryNotFoundException($"Source directory does not exist: {source}");

			//Source Directory Name does not exist under destination path - add it
			var newDestinationPath = Path.Combine(destination, new DirectoryInfo(source).Name);
			if (!DirectoryExists(newDestinationPath))
			{
				EnsureDirectoryExists(newDestinationPath);
			}
			destination = newDestinationPath;

			//Recursively move children
			foreach (var dir in EnumerateDirectories(source))
			{
				cancellationToken.ThrowIfCancellationRequested();
				// Children receive the new destination, so C:\a\b\c lands in D:\x\b\c.
				await MoveDirectoryAsync(dir, destination, cancellationToken).ConfigureAwait(false);
			}

			//Copy files
			foreach (var file in EnumerateFiles(source))
			{
				cancellationToken.ThrowIfCancellationRequested();
				// Each file is copied and then deleted only after both streams are disposed;
				// File.Create replaces a file of the same name already at the target.
				using (var sourceStream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Delete, 4096, FileOptions.None))
				using (var destinationStream = File.Create(Path.Combine(destination, new FileInfo(file).Name), 4096, FileOptions.Asynchronous))
					await sourceStream.CopyToAsync(destinationStream, 4096, cancellationToken).ConfigureAwait(false);
				File.Delete(file);
			}

			//At this point source directory is empty, delete it
			Directory.Delete(source);
		}

		/// <summary>
		/// With deleteIfExists the old tree and its files are removed first; without it, existing
		/// contents stay.
		/// </summary>
		public void CreateDirectory(string directory, bool deleteIfExists)
		{
			if (deleteIfExists)
				DeleteDirectory(directory);

			Directory.CreateDirectory(directory);
		}

		public void DeleteDirectory(string directory)
		{
			if (DirectoryExists(directory))
				Directory.Delete(directory, true);
		}

		/// <summary>
		/// Deletes from the bottom up: the files here, then each subdirectory recursively, then
		/// this directory with the non-recursive Directory.Delete, which throws if anything was
		/// added in the meantime.
		/// </summary>
		public async Task DeleteDirectoryAsync(string directory, CancellationToken cancellationToken = default(CancellationToken))
		{
			if (DirectoryExists(directory))
			{
				cancellationToken.ThrowIfCancellationRequested();
				//Ensure all files in the directory and any subdirectories are closed
				//See https://stackoverflow.com/questions/329355/cannot-delete-directory-with-directory-deletepath-true/1703799#1703799
				var filesInDirectory = EnumerateFiles(directory);
				foreach(var filepath in filesInDirectory)
				{
					// FileOptions.DeleteOnClose makes the file disappear when the using block
					// disposes the stream.
					using (var fs = new FileStream(filepath, FileMode.Open, FileAccess.Read, FileShare.Delete, 4096, FileOptions.DeleteOnClose))
						await fs.FlushAsync(cancellationToken).ConfigureAwait(false);
					cancellationToken.ThrowIfCancellationRequested();
				}
				//Recurse on subdirectories
				foreach(var subDirectoryPath in EnumerateDirectories(directory))
				{
					await DeleteDirectoryAsync(subDirectoryPath, cancellationToken).ConfigureAwait(false);
					cancellationToken.ThrowIfCancellationRequested();
				}
				//Delete
				Directory.Delete(directory);
			}
		}

		/// <summary>
		/// File.Copy runs without overwrite, so an existing destination file throws IOException,
		/// and files copied before it stay. Each subdirectory is copied to destination joined with
		/// that subdirectory's own name.
		/// </summary>
		public void CopyDirectoryTo(string source, string destination, bool recursive = true)
		{
			if (!DirectoryExists(source))
				throw new DirectoryNotFoundException($"Source directory does not exist: {source}");

			EnsureDirectoryExists(destination);

			foreach(var filepath in EnumerateFiles(source))
			{
				var destinationFile = Path.Combine(destination, new FileInfo(filepath).Name);
				File.Copy(filepath, destinationFile);
			}

			if(recursive)
			{
				foreach (var directory in EnumerateDirectories(source))
				{
					var subDirectoryName = GetDirectoryName(directory);
					var destinationDirectory = Path.Combine(destination, subDirectoryName);
					CopyDirectoryTo(directory, destinationDirectory, recursive);
				}
			}
		}

		/// <summary>
		/// Unlike CopyDirectoryTo, this version overwrites existing destination files through
		/// File.Create and does not check the source first. A missing source surfaces as the
		/// DirectoryNotFoundException from EnumerateFiles.
		/// </summary>
		public async Task CopyDirectoryToAsync(string source, string destination, bool recursive = true, CancellationToken cancellationToken = default(CancellationToken))
		{
			EnsureDirectoryExists(destination);
			//Copy files
			foreach (var file in EnumerateFiles(source))
			{
				cancellationToken.ThrowIfCancellationRequested();
				using (var sourceStream = File.OpenRead(file))
				using (var destinationStream = File.Create(Path.Combine(destination, new FileInfo(file).Name), 4096, FileOptions.Asynchronous))
					await sourceStream.CopyToAsync(destinationStream, 4096, cancellationToken).ConfigureAwait(false);
			}

			//Copy subdirectories
			if(recursive)
			{
				foreach (var dir in EnumerateDirectories(source))
				{
					cancellationToken.ThrowIfCancellationRequested();
					var destinationDirectory = Path.Combine(destination, GetDirectoryName(dir));
					CreateDirectory(destinationDirectory, false);
					await CopyDirectoryToAsync(dir, destinationDirectory, recursive, cancellationToken).ConfigureAwait(false);
				}
			}
		}
		#endregion

		#region File Services

		public string GetFilename(string path)
		{
			return new FileInfo(path).Name;
		}

		public int GetFileLength(string path)
		{
			return (int)(new FileInfo(path).Length);
		}

		public bool FileExists(string filename)
		{
			return File.Exists(filename);
		}

		/// <summary>
		/// actualFilePath always receives filename unchanged, whether or not the file exists.
		/// </summary>
		public bool FileExists(string filename, out string actualFilePath)
		{
			actualFilePath = filename;
			return File.Exists(filename);
		}

		public void DeleteFile(string filename)
		{
			File.Delete(filename);
		}

		public string CombinePath(params string[] paths)
		{
			return Path.Combine(paths);
		}

		/// <summary>
		/// File.Create truncates an existing file; the caller owns the returned stream and must
		/// dispose it.
		/// </summary>
		public Stream CreateFile(string filename)
		{
			return File.Create(filename);
		}

		public Stream OpenReadFile(string filename)
		{
			return File.OpenRead(filename);
		}

		public byte[] ReadAllBytes(string filename)
		{
			return File.ReadAllBytes(filename);
		}

		public IReadOnlyList<string> ReadAllLines(string filename)
		{
			return File.ReadAllLines(filename);
		}

		/// <summary>
		/// overwrite defaults to true here, unlike File.Copy; a missing origin makes CopyTo throw
		/// FileNotFoundException.
		/// </summary>
		public void CopyFileTo(string origin, string destination, bool overwrite = true)
		{
			var fileInfo = new FileInfo(origin);
			fileInfo.CopyTo(destination, overwrite);
		}

		#endregion

		public string GetCurrentDomainBaseDirectory()
		{
			return AppDomain.CurrentDomain.BaseDirectory;
		}

		public string GetMyDocumentsDirectory()
		{
			return Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
		}
	}


	public static class DirectoryServiceExtensions
	{
		/// <summary>
		/// With checkEncryptedVersion, the file counts as present if the platform-adjusted path or
		/// its .enc sibling exists; the FileNotFoundException thrown by FindEncryptedFilePath
		/// becomes false.
		/// </summary>
		public static Boolean FileExists(this IDirectoryService directoryService, string filepath, Boolean checkEncryptedVersion)
		{
			if(checkEncryptedVersion)
			{
				try
				{
					return directoryService.FindEncryptedFilePath(filepath) != null;
				}
				catch(FileNotFoundException)
				{
					return false;
				}
			}
			else
			{
				return directoryService.FileExists(filepath);
			}
		}

		/// <summary>
		/// The plain file wins over the encrypted one: for settings.json, it returns settings.json
		/// if present, otherwise settings.json.enc, otherwise it throws. The returned path is the
		/// one produced by GetCurrentPlatformSpecificFilePath, which may differ from the input.
		/// </summary>
		public static String FindEncryptedFilePath(this IDirectoryService directoryService, String filePath)
		{
			filePath = filePath.GetCurrentPlatformSpecificFilePath();

			if (directoryService.FileExists(filePath))
				return filePath;

			var normalEncryptedFilePath = (filePath + ".enc");
			if(directoryService.FileExists(normalEncryptedFilePath))
			{
				return normalEncryptedFilePath;
			}

			throw new System.IO.FileNotFoundException($"File not found: {filePath}.");
		}
	}
}
