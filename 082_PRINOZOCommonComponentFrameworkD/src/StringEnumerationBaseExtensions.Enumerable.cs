using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.Common.ComponentFramework.Data
{
    public static partial class StringEnumerationBaseExtensions
    {
        /// <summary>
        /// True when <paramref name="thisPosition"/> equals one of <paramref name="positions"/> (same type and name).
        /// </summary>
        public static bool IsAnyOf<T>(this T thisPosition, IEnumerable<T> positions)
            where T : StringEnumerationBase
        {
            return positions.Any(position => position == thisPosition);
        }
    }
}
