/*
 * Extension methods on IAdjustment<T> that map a position to and from its zero-based place in the
 * adjustment's PositionMap.OrderedPositions, and fetch localized, normalized or tooltip text for a
 * position through NGTranslationUtils. The current-position variants pass adj.Position into the
 * position-based methods, so all label and tooltip text for an adjustment comes from the same
 * NGTranslationUtils calls.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;

namespace ProFit.Framework.Utils
{
    public static class AdjustmentExtensions
    {
        /// <summary>
        /// Walks OrderedPositions with a counter starting at -1 and compares each entry using
        /// EqualityComparer&lt;T&gt;.Default, so a match on the first entry returns 0 and an empty
        /// map returns -1.
        /// </summary>
        public static int IndexOfPosition<T>(this IAdjustment<T> adj, T position)
        {
            var curIndex = -1;
            foreach (var curPosition in adj.PositionMap.OrderedPositions)
            {
                curIndex++;
                if (EqualityComparer<T>.Default.Equals(curPosition, position))
                {
                    return curIndex;
                }
            }
            return curIndex;
        }

        public static T GetPositionAtIndex<T>(this IAdjustment<T> adj, int index)
        {
            return adj.PositionMap.OrderedPositions[index];
        }

        
        public static string GetCatLabelForPosition<T>(this IAdjustment<T> adj, T position)
        {
            return NGTranslationUtils.GetLocalizedPositionLabelString<T>(adj, position);
        }

        public static string GetNormalizedCatLabelForPosition<T>(this IAdjustment<T> adj, T position)
        {
            return NGTranslationUtils.GetNormalizedPositionLabelString<T>(adj, position);
        }

        public static string GetCatLabelForCurrentPosition<T>(this IAdjustment<T> adj)
        {
            return adj.GetCatLabelForPosition(adj.Position);
        }

        public static string GetCatLabelForIndex<T>(this IAdjustment<T> adj, int index)
        {
            // Uses LINQ ElementAt, so an index outside the ordered positions throws instead of
            // producing a label.
            return NGTranslationUtils.GetLocalizedPositionLabelString<T>(adj, adj.PositionMap.OrderedPositions.ElementAt(index));
        }

        public static string GetCatTooltipForPosition<T>(this IAdjustment<T> adj, T position)
        {
            return NGTranslationUtils.GetPositionTooltipString<T>(adj, position);
        }

        public static string GetCatTooltipForAdjustment<T>(this IAdjustment<T> adj)
        {
            return adj.GetCatTooltipForPosition(adj.Position);
        }
    }
}
