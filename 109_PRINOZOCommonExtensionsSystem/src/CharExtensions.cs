/*
 * Converts a single hexadecimal digit character to its numeric value.
 */
using System;

namespace PRINOZO.Common.Extensions.System
{
    public static class CharExtensions
    {
        /// <summary>
        /// The value of one hex digit, upper or lower case, e.g. 'b' gives 11.
        /// </summary>
        public static byte ParseHexCharacterAsByte(this char hexCharacter)
        {
            if (hexCharacter >= '0' && hexCharacter <= '9')
            {
                // Subtracting '0' maps '0' through '9' to 0 through 9.
                return (byte)(hexCharacter - '0');
            }

            if (hexCharacter >= 'a' && hexCharacter <= 'f')
            {
                // For example, 'c' - 'a' + 10 = 12.
                return (byte)(hexCharacter - 'a' + 10);
            }

            if (hexCharacter >= 'A' && hexCharacter <= 'F')
            {
                return (byte)(hexCharacter - 'A' + 10);
            }

            // Any other character, whitespace included, throws FormatException.
            throw new FormatException(FormattableString.Invariant($"'{hexCharacter}' is not a hex digit."));
        }
    }
}
