using System;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace PRINOZO.Common.Extensions.System
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// Checks to ensure that the provided input is not null. If it is null, an <see cref="ArgumentNullException"/> is thrown.
        /// </summary>
        /// <returns>Returns the non-null input.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static T ThrowIfNull<T>(this T input, [CallerArgumentExpression(nameof(input))] string parameterName = null)
            where T : class
        {
            // The name is validated before the null check, so a bad name fails even for non-null
            // input.
            parameterName.AssertParameterNameIsValid();

            return input ?? throw new ArgumentNullException(parameterName);
        }

        /// <summary>
        /// Checks to ensure that the provided value has a value. If it does not, an <see cref="ArgumentNullException"/> is thrown.
        /// </summary>
        /// <returns>Returns the non-null value.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static T ThrowIfHasNoValue<T>(this T? input, string parameterName)
            where T : struct
        {
            parameterName.AssertParameterNameIsValid();

            return input ?? throw new ArgumentNullException(parameterName);
        }

        public static T ConvertTo<T>(this object input)
        {
            // Enums are IConvertible, but Convert.ChangeType cannot produce them, so they are cast
            // directly.
            if (typeof(IConvertible).IsAssignableFrom(typeof(T)) && (!typeof(T).IsEnum))
            {
                return (T)Convert.ChangeType(input, typeof(T), CultureInfo.InvariantCulture);
            }
            else
            {
                // Unboxing needs the exact type, so a boxed int cast to long throws
                // InvalidCastException.
                return (T)input;
            }
        }
    }
}
