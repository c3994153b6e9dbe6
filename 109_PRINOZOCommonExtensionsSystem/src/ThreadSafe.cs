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

        /// <summary>A factory that gives null (nothing to hold yet) leaves the field empty, to be asked again.</summary>
        public static T LazyInit<T>(ref T target, Func<T> valueFactory) where T : class
        {
            return target ?? Interlocked.CompareExchange(ref target, valueFactory(), null) ?? target;
        }
    }
}
