using System;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.Common.Extensions.System
{
    public static class EnumUtils
    {
        /// <summary>
        /// Values come in the order Enum.GetValues returns them, sorted by unsigned magnitude, and
        /// members sharing a value each appear.
        /// </summary>
        public static IEnumerable<T> GetValues<T>() where T : Enum
        {
            return Enum.GetValues(typeof(T)).Cast<T>();
        }

        public static T Parse<T>(string value, bool allowUndefinedNumericValue = false, bool ignoreCase = false)
            where T : Enum
        {
            // Enum.Parse accepts numeric strings too, so "42" parses even when no member has that
            // value.
            var returnValue = (T)Enum.Parse(typeof(T), value, ignoreCase);

            // Rejects numeric values with no named member unless allowed; combined flag values
            // also fail, because IsDefined matches single members only.
            if (!allowUndefinedNumericValue && !Enum.IsDefined(typeof(T), returnValue))
            {
                throw new ArgumentOutOfRangeException(nameof(value), value, $"The specified value does not exist within the {typeof(T)?.ToString()} enumeration.");
            }

            return returnValue;
        }

        /// <summary>
        /// Combines all the defined flags of an enum with a bitwise OR.
        /// Note: This method does NOT validate that the specified enum is decorated with the <see cref="FlagsAttribute"/> attribute; this is the responsibility of the consumer.
        /// </summary>
        public static T GetAllFlags<T>() where T : Enum
        {
            var underlyingType = Enum.GetUnderlyingType(typeof(T));
            return EnumExtensions.GetAllDefinedFlagsAsInt64(typeof(T), underlyingType).ToEnum<T>(underlyingType);
        }
    }
}
