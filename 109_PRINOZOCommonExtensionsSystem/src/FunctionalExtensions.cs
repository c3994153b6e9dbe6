/*
 * Pipeline helpers: Map returns what a function makes of the value, and Tee runs an action on the
 * value and returns the value itself.
 */
using System;
using System.Diagnostics;

namespace PRINOZO.Common.Extensions.System
{
    public static class FunctionalExtensions
    {
        [DebuggerNonUserCode]
        public static TResult Map<TSource, TResult>(this TSource source, Func<TSource, TResult> fn)
        {
            return fn(source);
        }

        [DebuggerNonUserCode]
        public static T Tee<T>(this T source, Action<T> action)
        {
            action(source);
            return source;
        }
    }
}
