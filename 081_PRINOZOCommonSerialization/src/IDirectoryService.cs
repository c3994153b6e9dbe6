/*
 * Declares the file-system operations the serialization code relies on: finding and enumerating
 * files and directories, reading, creating and deleting files, and building and querying paths.
 * Callers depend on this interface and not on System.IO directly, so any implementation can be
 * substituted.
 */
using System.Collections.Generic;
using System.IO;

namespace PRINOZO.Common.Serialization
{
    /// <summary>
    /// File and directory access that callers can replace, for example with a protected or cached store.
    /// </summary>
    public interface IDirectoryService
    {
        IEnumerable<string> GetFiles(string path, string pattern, bool searchSubdirectories = false);

        /// <summary>
        /// Here pattern and searchSubdirectories are optional, unlike in GetFiles, where pattern
        /// must be passed.
        /// </summary>
        IEnumerable<string> EnumerateFiles(string path, string pattern = null, bool searchSubdirectories = false);

        /// <summary>
        /// Takes several input paths together with one extension, not a single directory and a
        /// pattern.
        /// </summary>
        IEnumerable<string> EnumerateFilesWithExtension(IEnumerable<string> inputPaths, string extension);

        IEnumerable<string> EnumerateDirectories(string path, string pattern = null, bool searchSubdirectories = false);

        string FindParentDirectoryWithName(string currentDirectoryPath, string parentName);

        string GetParentDirectory(string path);

        void EnsureDirectoryExists(string path);

        string GetDirectoryName(string path);

        string GetFullDirectoryPath(string path);

        bool DirectoryExists(string path);

        void SetCurrentDirectory(string path);

        string GetCurrentDirectory();

        void CreateDirectory(string directory, bool deleteIfExists);

        string GetFilename(string path);

        int GetFileLength(string path);

        bool FileExists(string filename);

        /// <summary>
        /// Besides the yes-or-no answer, this overload returns through actualFilePath the path the
        /// implementation resolved.
        /// </summary>
        bool FileExists(string filename, out string actualFilePath);

        void DeleteFile(string filename);

        string CombinePath(params string[] paths);

        /// <summary>
        /// CreateFile and OpenReadFile return a Stream, which the caller must dispose.
        /// </summary>
        Stream CreateFile(string filename);

        Stream OpenReadFile(string filename);

        byte[] ReadAllBytes(string filename);

        IReadOnlyList<string> ReadAllLines(string filename);

        string GetCurrentDomainBaseDirectory();

        string GetMyDocumentsDirectory();
    }
}
