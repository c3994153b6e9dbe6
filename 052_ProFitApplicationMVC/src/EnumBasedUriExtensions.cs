/*
 * Turns an enum value into a "TypeName.ValueName" string and parses such a string back, accepting
 * it only when the type name matches the target enum.
 */
using System;

namespace ProFit.Application.MVC
{
    public static class EnumBasedUriExtensions
    {
        public static string EnumToUriString<TEnum>(this TEnum value) where TEnum : Enum
        {
            return $"{typeof(TEnum).Name}.{value}";
        }

        public static bool TryParseEnumBasedUri<TEnum>(this string uriString, out TEnum enumValue) where TEnum : struct, Enum
        {
            enumValue = default(TEnum);

            // The string needs exactly one dot. "FittingViewType.QuickFit" splits into two parts
            // and parses. A string with no dot or with two dots returns false, leaving enumValue
            // at its default.
            var segments = uriString.Split('.');

            if (segments.Length != 2)
            {
                return false;
            }

            var typeName = segments[0];

            if (typeof(TEnum).Name != typeName)
            {
                return false;
            }

            var valueName = segments[1];

            return Enum.TryParse(valueName, out enumValue);
        }
    }
}
