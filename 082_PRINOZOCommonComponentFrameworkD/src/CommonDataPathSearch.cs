using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace PRINOZO.Common.ComponentFramework.Data
{
    /// <summary>
    /// Checks in order for the existence of the provided paths
    /// and return the first one that is found to be an existing location.
    /// </summary>
    public class CommonDataPathSearch : ICommonDataPath
    {
        private readonly IEnumerable<string> _pathsToLookFor;
        private string _pathWeAreUsing;

        /// <summary>
        /// Prefer paths to be absolute because otherwise it will be looking at paths
        /// relative to the <see cref="System.Environment.CurrentDirectory"/>
        /// </summary>
        /// <param name="paths"></param>
        public CommonDataPathSearch(IEnumerable<string> paths)
        {
            _pathsToLookFor = paths;
        }

        /// <summary>
        /// The first existing directory is cached on the first call; later calls do not look at the
        /// disk again.
        /// </summary>
        public string GetCommonDataPath()
        {
            if (_pathWeAreUsing == null) {
                _pathWeAreUsing = _pathsToLookFor.FirstOrDefault(path =>
                    {
                        // A path whose existence check throws is treated as missing, so the search
                        // moves on to the next one.
                        try { return Directory.Exists(path); }
                        catch { return false; }
                    });
                if (_pathWeAreUsing == null) {
                    var sb = new StringBuilder();
                    // When no path exists, every candidate is listed in the exception message. The
                    // search runs again on the next call.
                    foreach (var path in _pathsToLookFor) { sb.Append("\r\n     --> ").Append(path); }
                    sb.Append("\r\n");
                    throw new FileNotFoundException("Common data path not found in any of these locations:" + sb.ToString());
                }
            }
            return _pathWeAreUsing;
        }
    }
}
