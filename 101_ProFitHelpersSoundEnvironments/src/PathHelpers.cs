/*
 * Gives the folder that audio file lookups search, taken from AppPathManager.ConfigPath.
 */
using ProFit.Framework.Configuration;

namespace ProFit.Helpers.SoundEnvironments
{
    public sealed class PathHelpers
    {
        public static string GetExecutingPath()
        {
            return AppPathManager.ConfigPath;
        }
    }
}
