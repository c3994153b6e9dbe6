namespace PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput.Implementation
{
    using System.Collections.Generic;

    /// <summary>
    ///     A class with static helper methods used for cached data stores
    /// </summary>
    internal static class CachedModelingDataExtensions
    {
        /// <summary>
        ///     A helper method to clear cached data in a given cache
        /// </summary>
        /// <typeparam name="T">the cached entry type</typeparam>
        /// <param name="cache">the cache to clear</param>
        /// <param name="presetIndex">if supplied, clears only the cached data in this preset index, otherwise clears the entire cache</param>
        internal static void ClearCache<T>(this IDictionary<int, T> cache, int? presetIndex)
        {
            // With a preset index given, only that entry is removed, and an absent entry is
            // ignored. With null, every preset's data is removed.
            if (presetIndex != null)
            {
                if (cache.ContainsKey(presetIndex.Value))
                {
                    cache.Remove(presetIndex.Value);
                }
            }
            else
            {
                cache.Clear();
            }
        }
    }
}
