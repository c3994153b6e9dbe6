/*
 * Provides the writable data path by returning whatever the injected common data path reports, so
 * both paths name the same location.
 */
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.Common.ComponentFramework.Data
{
    /// <summary>
    /// Returns <see cref="ICommonDataPath.GetCommonDataPath"/> of an installer-provided
    /// <see cref="ICommonDataPath"/> instance.
    /// </summary>
    public class DefaultWritableDataPath : IWritableDataPath
    {
        private readonly ICommonDataPath _commonDataPath;
        public DefaultWritableDataPath(ICommonDataPath commonDataPath)
        {
            _commonDataPath = commonDataPath.ThrowIfNull(nameof(commonDataPath));
        }
        public string GetWritableDataPath()
        {
            // Delegates on every call; no value is cached here.
            return _commonDataPath.GetCommonDataPath();
        }
    }
}
