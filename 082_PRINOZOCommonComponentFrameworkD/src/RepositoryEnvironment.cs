/*
 * Finds the repository root by searching from a starting path for a folder that holds
 * _Solutions/CompletePRINOZO.sln, and derives the SDK source path from that root. Both paths are
 * computed on first access and cached in fields; a search that throws caches nothing, so the next
 * access searches again. The upward check runs first, and sibling folders are checked only if it
 * finds nothing.
 */
using System.IO;
using System.Reflection;

namespace PRINOZO.Common.ComponentFramework.Data
{
    public class RepositoryEnvironment
    {
        private readonly string _startingDirectory;
        private static RepositoryEnvironment _common;
        private string _rootPath;
        private string _sdkSourcePath;

        public static RepositoryEnvironment Common => _common ??= new RepositoryEnvironment();

        public string RootPath => _rootPath ??= GetRepositoryRootPath();

        public string SdkSourcePath => _sdkSourcePath ??= Path.GetFullPath(Path.Combine(RootPath, "SDK", "Source"));

        /// <summary>
        /// With no argument the start is the executing assembly's file path, so the search begins
        /// at that file and moves on to its folder next.
        /// </summary>
        public RepositoryEnvironment(string? startingDirectory = null)
        {
            _startingDirectory = startingDirectory ?? Assembly.GetExecutingAssembly().Location;
        }

        #region parsing

        #region duplicated logic

        private string GetRepositoryRootPath()
        {
            return FindRepoRoot(_startingDirectory);
        }

        private static string FindRepoRoot(string startingDirectory)
        {
            var repoRoot = FindRepoRootFast(startingDirectory);

            if (repoRoot is not null)
            {
                return repoRoot;
            }

            repoRoot = FindRepoRootSlow(startingDirectory);

            if (repoRoot is not null)
            {
                return repoRoot;
            }

            throw new FileNotFoundException($"Could not find PRINOZO solution file when looked upwards starting from '{startingDirectory}'.");
        }

        private static string? FindRepoRootFast(string startingDirectory)
        {
            // Checks the start and then each ancestor in turn, so the nearest ancestor holding the
            // solution wins.
            for (var dir = new DirectoryInfo(startingDirectory); dir is not null; dir = dir.Parent)
            {
                if (TryFindRepoRootInDirectory(dir.FullName, out var repoRoot))
                {
                    return repoRoot;
                }
            }

            return null;
        }

        private static string? FindRepoRootSlow(string startingDirectory)
        {
            // For a start of X/a/b this checks every subfolder of X/a, then every subfolder of X,
            // one level below each ancestor, and returns the first match in GetDirectories order.
            for (var dir = new DirectoryInfo(startingDirectory); dir is not null; dir = dir.Parent)
            {
                var parentDir = dir.Parent;

                if (parentDir is null)
                {
                    continue;
                }

                // Exceptions from Directory.GetDirectories, such as for an unreadable folder,
                // propagate to the caller.
                foreach (var subdirPath in Directory.GetDirectories(parentDir.FullName))
                {
                    if (TryFindRepoRootInDirectory(subdirPath, out var repoRoot))
                    {
                        return repoRoot;
                    }
                }
            }

            return null;
        }

        private static bool TryFindRepoRootInDirectory(string directoryPath, out string? repoRoot)
        {
            // A folder counts as the repository root only if it contains
            // _Solutions/CompletePRINOZO.sln.
            if (File.Exists(Path.Combine(directoryPath, "_Solutions", "CompletePRINOZO.sln")))
            {
                repoRoot = directoryPath;
                return true;
            }

            repoRoot = null;
            return false;
        }
        #endregion
        #endregion
    }
}
