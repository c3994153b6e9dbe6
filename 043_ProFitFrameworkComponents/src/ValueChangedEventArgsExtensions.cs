using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.Framework.Components
{
    public static class ValueChangedEventArgsExtensions
    {
        /// <summary>
        /// Returns 'true' if the old or new value was set to the specified value, but the value was actually changed.
        /// For example, an event where the old value was 'bool??(null)' and the new value was 'true' would return 'true' when checking
        /// if the 'ValueChangeIncludes(true)'
        /// </summary>
        public static bool ValueChangeIncludes<T>(this IValueChangedEventArgs<T> args, T value)
        {
            var oldMatches = EqualityComparer<T>.Default.Equals(args.OldValue, value);
            var newMatches = EqualityComparer<T>.Default.Equals(args.NewValue, value);
            if (!oldMatches && !newMatches)
                return false;

            // A matching value does not count when old and new are equal, for example true to
            // true.
            return !EqualityComparer<T>.Default.Equals(args.OldValue, args.NewValue);
        }
    }
}
