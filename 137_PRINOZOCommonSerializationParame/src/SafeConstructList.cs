using System;
using System.Collections.Generic;

namespace PRINOZO.Common.Serialization.Parameters.Compiled
{
    /// <summary>
    /// Copies a collection that another thread may change while it is being copied.
    /// </summary>
    public static class SafeConstructList
    {
        private const int Attempts = 3;

        /// <summary>
        /// Returns a list of the items of <paramref name="source"/>, or null for null; when the collection
        /// changes during the copy, the copy starts over.
        /// </summary>
        public static List<T> Copy<T>(IEnumerable<T> source)
        {
            if (source == null)
            {
                return null;
            }

            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    return new List<T>(source);
                }
                catch (InvalidOperationException) when (attempt < Attempts)
                {
                }
            }
        }
    }
}
