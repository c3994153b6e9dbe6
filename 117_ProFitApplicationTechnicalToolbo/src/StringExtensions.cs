using System;
using System.Linq;

namespace ProFit.Application.TechnicalToolbox
{
    /// <summary>
    /// Utility class to assist with strings
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Returns true if needle matches haystack
        /// </summary>
        public static bool IsPartialMatch(this string haystack, string needle)
        {
            // Case is ignored; an empty needle always matches and a null on either side throws.
            return haystack.ToLowerInvariant().Contains(needle.ToLowerInvariant());
        }


    }
}
