using PRINOZO.Common.Extensions.System;

namespace PRINOZO.Common.ComponentFramework.Data
{
    /// <summary>
    /// Returns a string identifying a directory that contains common programmable data for the application.  Typically files
    /// found under this path are not recorded as part of the instrument configuration, but instead contain capabilities or limits
    /// of the platform hardware.  Common data path files may be protected with signatures or ACLs to avoid tampering.
    /// </summary>
    public class CommonDataPath : ICommonDataPath
    {
        private readonly string _path;
        public CommonDataPath(string path)
        {
            // A null, empty or whitespace path is rejected here, so GetCommonDataPath never
            // returns one.
            _path = path.ThrowIfNullOrWhiteSpace(nameof(path));
        }
        public string GetCommonDataPath()
        {
            return _path;
        }
    }
}
