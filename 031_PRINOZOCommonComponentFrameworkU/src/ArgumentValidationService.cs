/*
 * Offers a shared instance with one check that rejects null or empty strings by throwing
 * ArgumentException that names the given argument.
 */
using System;

namespace PRINOZO.Common.ComponentFramework.Utils
{
    public class ArgumentValidationService : IArgumentValidationService
    {
        private static ArgumentValidationService _common;

        public static IArgumentValidationService Common => Extensions.System.ThreadSafe.LazyInit(ref _common);

        public void ValidateStringArgument(string stringToValidate, string argumentName)
        {
            // Whitespace-only strings pass, since only null and length zero are rejected.
            if (string.IsNullOrEmpty(stringToValidate))
            {
                throw new ArgumentException("Argument is null or empty", argumentName);
            }
        }
    }
}
