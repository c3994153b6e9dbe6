/*
 * Turns an object into a List<T>. A sequence that is already typed as T is copied through AsList.
 * Any other non-generic sequence has each item converted with Convert.ChangeType in the invariant
 * culture, so object[] {"1", "2"} requested as int gives [1, 2]. Null and objects that are not
 * sequences raise ArgumentException.
 */
namespace PRINOZO.Common.Parameters.Utilities
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using Extensions.System;

    public class ListConverter: IListConverter
    {
        private static ListConverter _common;
        public static IListConverter Common => ThreadSafe.LazyInit(ref _common);

        public List<T> AsList<T>(object obj)
        {
            if (obj is IEnumerable<T> typedSequence)
            {
                return typedSequence.AsList();
            }

            if (!(obj is IEnumerable sequence))
            {
                throw new ArgumentException(FormattableString.Invariant(
                    $"Unable to coerce type {obj?.GetType()} into {typeof(List<T>)}"));
            }

            return (from object item in sequence
                select (T) Convert.ChangeType(item, typeof(T), CultureInfo.InvariantCulture)).ToList();
        }
    }
}
