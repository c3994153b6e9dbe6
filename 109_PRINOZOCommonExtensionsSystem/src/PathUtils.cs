/*
 * Rewrites both forward and backward slashes in a path to one separator, the platform's by
 * default. A null path yields null.
 */
using System.IO;

namespace PRINOZO.Common.Extensions.System
{
    public static class PathUtils
    {
        public static string? GetCurrentPlatformSpecificFilePath(this string? path, char? directorySeparatorOverride = null)
        {
            var directorySeparator = directorySeparatorOverride ?? Path.DirectorySeparatorChar;
            return path?.Replace('/', directorySeparator).Replace('\\', directorySeparator);
        }
    }
}
