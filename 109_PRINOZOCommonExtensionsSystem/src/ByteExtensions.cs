using System;

namespace PRINOZO.Common.Extensions.System
{
    public static class ByteExtensions
    {
        /// <summary>
        /// Throws an <see cref="ArgumentOutOfRangeException"/> if <paramref name="value"/> is less than <paramref name="lowerBound"/>, and returns <paramref name="value"/> otherwise.
        /// </summary>
        public static byte ThrowIfLessThan(this byte value, string parameterName, byte lowerBound)
        {
            if (value < lowerBound)
            {
                throw new ArgumentOutOfRangeException(parameterName, value, FormattableString.Invariant($"Must not be less than {lowerBound}."));
            }

            return value;
        }
    }
}
