/*
 * Adds a ForEach extension that runs an action on each item in enumeration order; an exception
 * from the action ends the loop.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace ProFit.Framework.Components
{
    public static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> collection, Action<T> action)
        {
            foreach (T item in collection)
            {
                action(item);
            }
        }
    }
}
