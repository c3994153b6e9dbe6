using System.Collections.Generic;

namespace ProFit.Framework.Components
{
    /// <summary>
    /// Adds the item unless the collection already holds an equal one (the collection's own equality).
    /// </summary>
    public static class CollectionExtensions
    {
        public static void AddIfNotPresent<T>(this ICollection<T> collection, T item)
        {
            if (!collection.Contains(item))
            {
                collection.Add(item);
            }
        }
    }
}
