using System;

namespace PRINOZO.Common.Extensions.System
{
    public static class StringExtensions
    {
        /// <summary>
        /// Throws an <see cref="ArgumentException"/> if <paramref name="input"/> is null or empty, and returns it otherwise.
        /// </summary>
        public static string ThrowIfNullOrEmpty(this string input, string parameterName)
        {
            parameterName.AssertParameterNameIsValid();
            if (string.IsNullOrEmpty(input))
            {
                throw new ArgumentException("Must not be null or empty.", parameterName);
            }

            return input;
        }

        /// <summary>
        /// Throws an <see cref="ArgumentException"/> if <paramref name="input"/> is null, empty or only white space, and returns it otherwise.
        /// </summary>
        public static string ThrowIfNullOrWhiteSpace(this string input, string parameterName)
        {
            parameterName.AssertParameterNameIsValid();
            if (string.IsNullOrWhiteSpace(input))
            {
                throw new ArgumentException("Must not be null, empty or white space.", parameterName);
            }

            return input;
        }

        /// <summary>
        /// A parameter name given to the argument checks must name something: null, empty or white
        /// space is a fault of the calling code.
        /// </summary>
        public static void AssertParameterNameIsValid(this string parameterName)
        {
            if (string.IsNullOrWhiteSpace(parameterName))
            {
                throw new ArgumentException("The parameter name must not be null, empty or white space.", nameof(parameterName));
            }
        }
    }
}
