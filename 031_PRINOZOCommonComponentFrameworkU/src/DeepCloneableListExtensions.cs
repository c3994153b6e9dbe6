/*
 * Deep-copies a read-only list into a new List<T> in the same order by calling DeepClone on each
 * element in turn.
 */
using System.Collections.Generic;

namespace PRINOZO.Common.ComponentFramework.Utils
{
    public static class DeepCloneableListExtensions
    {
        public static List<T> DeepClone<T>(this IReadOnlyList<T> self) where T : IDeepCloneable<T>
        {
            List<T> newList = new List<T>(self.Count);
            for (int i = 0; i < self.Count; i++)
            {
                newList.Add(self[i].DeepClone());
            }

            return newList;
        }
    }
}
