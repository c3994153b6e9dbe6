using System;

namespace PRINOZO.Common.ComponentFramework.Data
{
    /// <summary>
    /// Provides extensions for the <see cref="Side" /> enumeration.
    /// </summary>
    public static class SideExtensions
    {
        /// <summary>
        /// Validates that the specified side is <see cref="Side.Left" /> or <see cref="Side.Right" />.
        /// </summary>
        public static Side ValidateArgument(this Side side, string paramName)
        {
            if (side == Side.Unknown)
            {
                throw new ArgumentOutOfRangeException(paramName, "The channel must be left or right, not unknown.");
            }

            return side;
        }

        /// <summary>
        /// Returns the <see cref="Side" /> opposite that of the specified <see cref="Side" />.
        /// </summary>
        public static Side GetOtherSide(this Side side)
        {
            // Unknown and any value not defined in the enum map to Unknown.
            switch (side)
            {
                case Side.Left:
                    return Side.Right;
                case Side.Right:
                    return Side.Left;
                default:
                    return Side.Unknown;
            }
        }
    }
}
