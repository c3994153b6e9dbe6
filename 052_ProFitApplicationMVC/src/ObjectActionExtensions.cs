using System;

namespace ProFit.Application.MVC
{
    /// <summary>
    /// The fluent forms the fitting model and session controller use (written from their callers): Using runs an action
    /// on a value and hands the same value back, where the model creates or caches it; Do runs an action on a value,
    /// called as <c>x?.Do(...)</c> where the value may be missing.
    /// </summary>
    public static class ObjectActionExtensions
    {
        public static T Using<T>(this T value, Action<T> action)
        {
            action(value);
            return value;
        }

        public static void Do<T>(this T value, Action<T> action)
        {
            action(value);
        }
    }
}
