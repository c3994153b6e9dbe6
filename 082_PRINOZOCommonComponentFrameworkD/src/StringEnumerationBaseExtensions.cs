/*
 * Lets IsAnyOf take its candidates as separate arguments by calling the IsAnyOf overload that
 * takes a sequence.
 */
using System.Linq;

namespace PRINOZO.Common.ComponentFramework.Data
{
    public static partial class StringEnumerationBaseExtensions
    {
        public static bool IsAnyOf<T>(this T thisPosition, params T[] positions)
            where T : StringEnumerationBase
        {
            return thisPosition.IsAnyOf(positions.AsEnumerable());
        }
    }
}
