/*
 * Extension helpers that read an enum member's Description attribute, check a value against the
 * enum's named members, and treat enum values as bit sets. HasUndefinedFlags and Sanitize both
 * widen the value to a long with ToLong, combine it with the OR of every defined member from
 * GetAllDefinedFlagsAsInt64, and narrow the result back with ToEnum. ulong-backed enums take a
 * separate cast path in each of those three helpers, so their full 64-bit range survives the trip
 * through long.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace PRINOZO.Common.Extensions.System
{
    public static class EnumExtensions
    {
        public static string GetDescription(this Enum value)
        {
            var type = value.GetType();
            // Enum.GetName returns null for a value that matches no member, such as a combination
            // of flags, so such values yield null.
            var name = Enum.GetName(type, value);

            if (name != null)
            {
                var field = type.GetField(name);

                // A named member without a DescriptionAttribute also yields null.
                if (field != null && Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute)) is DescriptionAttribute attr)
                {
                    return attr.Description;
                }
            }

            return null;
        }

        /// <summary>
        /// Checks to see if the specified <paramref name="value"/> is in the enumeration <typeparamref name="T"/>. If it is not, <see cref="ArgumentOutOfRangeException"/> is thrown.
        /// </summary>
        public static T ThrowIfValueIsUndefined<T>(this T value, string parameterName)
            where T : Enum
        {
            if (!Enum.IsDefined(typeof(T), value))
            {
                throw new ArgumentOutOfRangeException(parameterName, $"Enumeration of type {typeof(T)} does not have a defined value of {value}");
            }

            return value;
        }

        private static long ToLong<T>(this T input, Type underlyingType) where T : Enum, IConvertible
        {
            // IConvertible.ToInt64 throws OverflowException for ulong values above long.MaxValue,
            // so ulong enums are unboxed and cast to long, keeping the bit pattern.
            return (underlyingType == typeof(ulong)) ? (long)(ulong)(object)input : input.ToInt64(CultureInfo.InvariantCulture);
        }

        public static bool HasUndefinedFlags<T>(this T value, out T undefinedFlags) where T : Enum, IConvertible
        {
            var underlyingType = Enum.GetUnderlyingType(typeof(T));
            // The complement of all defined bits masks the bits no member uses. With members 1, 2
            // and 4, the defined value is 7 and input 9 leaves 8, so the method returns true with
            // undefinedFlags = 8.
            var allDefinedFlags = ~EnumExtensions.GetAllDefinedFlagsAsInt64(typeof(T), underlyingType);
            var inputAsLong = value.ToLong(underlyingType);
            var undefinedLongFlags = allDefinedFlags & inputAsLong;
            undefinedFlags = undefinedLongFlags.ToEnum<T>(underlyingType);
            return undefinedLongFlags != 0;
        }

        public static T Sanitize<T>(this T value) where T : Enum, IConvertible
        {
            var underlyingType = Enum.GetUnderlyingType(typeof(T));
            var allDefinedFlags = EnumExtensions.GetAllDefinedFlagsAsInt64(typeof(T), underlyingType);
            var inputAsLong = value.ToLong(underlyingType);
            // Keeps only the bits that some member uses. With members 1, 2 and 4, input 13 becomes
            // 5.
            var sanitizedLong = allDefinedFlags & inputAsLong;
            return sanitizedLong.ToEnum<T>(underlyingType);
        }

        internal static long GetAllDefinedFlagsAsInt64(Type enumerationType, Type underlyingType)
        {
            var definedValues = Enum.GetValues(enumerationType);
            long combinedFlags = 0;

            // ulong members are iterated as ulong because converting ones above long.MaxValue to
            // Int64 would overflow.
            if (underlyingType == typeof(ulong))
            {
                ulong buffer = 0;

                foreach (ulong definedFlags in definedValues)
                {
                    buffer |= definedFlags;
                }

                combinedFlags = (long)buffer;
            }
            else
            {
                foreach (var definedFlags in definedValues)
                {
                    // Negative members of signed types are sign-extended, so a member of -1 sets
                    // all 64 bits.
                    var definedFlagsAsLong = Convert.ToInt64(definedFlags, CultureInfo.InvariantCulture);
                    combinedFlags |= definedFlagsAsLong;
                }
            }

            return combinedFlags;
        }

        internal static T ToEnum<T>(this long input, Type underlyingType)
        {
            // Convert.ChangeType narrows the long to the underlying type and throws
            // OverflowException if it does not fit. The boxed integral value then unboxes to T.
            return (underlyingType == typeof(ulong)) ? (T)(object)((ulong)input) : (T)Convert.ChangeType(input, underlyingType, CultureInfo.InvariantCulture);
        }
    }
}
