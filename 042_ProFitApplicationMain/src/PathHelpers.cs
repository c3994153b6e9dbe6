/*
 * Returns AppPathManager.ConfigPath as the executing path.
 */
using ProFit.Framework.Configuration;


namespace ProFit.Application.Main
{
    public class PathHelpers
    {

        public static string GetExecutingPath()
        {
            return AppPathManager.ConfigPath;
        }
    }
}
