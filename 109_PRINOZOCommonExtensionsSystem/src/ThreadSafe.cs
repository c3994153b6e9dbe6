using System;
using System.Threading;

namespace PRINOZO.Common.Extensions.System
{
    /// <summary>
    /// Lazy initialization of shared fields: the first value stored wins, and every caller gets it.
    /// </summary>
    public static class ThreadSafe
    {
        public static T LazyInit<T>(ref T target) where T : class, new()
        {
            return LazyInitializer.EnsureInitialized(ref target);
        }

        public static T LazyInit<T>(ref T target, Func<T> valueFactory) where T : class
        {
            return LazyInitializer.EnsureInitialized(ref target, valueFactory);
        }
    }
}
