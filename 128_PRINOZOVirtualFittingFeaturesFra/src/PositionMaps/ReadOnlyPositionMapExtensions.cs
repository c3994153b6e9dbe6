using PRINOZO.Common.Extensions.System;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.VirtualFitting.Features.Framework.PositionMaps
{
   /// <summary>
   /// A host of extension functions for read-only position map.
   /// </summary>
   public static class ReadOnlyPositionMapExtensions
   {
      /// <summary>
      /// Returns an enumerable which contains the ordered sequence of position/position item tuples from a read-only position map.
      /// </summary>
      /// <typeparam name="TPosition">The position type.</typeparam>
      /// <param name="positionMap">The position map.</param>
      /// <returns>The ordered sequence of position/position item tuples.</returns>
      public static IEnumerable<KeyValuePair<TPosition,IReadOnlyPositionItem>> ToOrderedEnumerable<TPosition>(this IReadOnlyPositionMap<TPosition> positionMap)
      {
         positionMap.ThrowIfNull(nameof(positionMap));
         
         return positionMap.OrderedPositions.Select(position => new KeyValuePair<TPosition, IReadOnlyPositionItem>(position, positionMap[position]));
      }

      /// <summary>
      /// Returns an enumerable which contains the set of enabled positions from a read-only position map.
      /// </summary>
      /// <typeparam name="TPosition">The position type.</typeparam>
      /// <param name="positionMap">The position map.</param>
      /// <returns>The set of enabled positions.</returns>
      public static IEnumerable<TPosition> GetEnabledPositions<TPosition>(this IReadOnlyPositionMap<TPosition> positionMap)
      {
         positionMap.ThrowIfNull(nameof(positionMap));

         // Keeps the map's order, and is evaluated lazily on each enumeration.
         return positionMap.ToOrderedEnumerable().Where(kvp => kvp.Value.Enabled).Select(kvp => kvp.Key);
      }

      /// <summary>
      /// Finds position with the maximum enabled value. Assumes no holes in the ordered positions.
      /// </summary>
      /// <param name="positionMap">The position map.</param>
      /// <returns>The maximum enabled position value.</returns>
      public static int FindMaxEnabledPosition (this IReadOnlyPositionMap<int> positionMap)
      {
         // Walks ordered positions backwards, so the result is the last enabled entry in order,
         // which equals the maximum only when positions are sorted ascending.
         return CommonFindEnabledPosition(positionMap, positionMap.OrderedPositions.Reverse());
      }

      /// <summary>
      /// Finds position with the minimum enabled value. Assumes no holes in the ordered positions.
      /// </summary>
      /// <param name="positionMap">The position map.</param>
      /// <returns>The minimum enabled position value.</returns>
      public static int FindMinEnabledPosition (this IReadOnlyPositionMap<int> positionMap)
      {
         return CommonFindEnabledPosition(positionMap, positionMap.OrderedPositions);
      }

      private static int CommonFindEnabledPosition(IReadOnlyPositionMap<int> positionMap, IEnumerable<int> orderedPositions)
      {
         foreach (var position in orderedPositions)
         {
            if (positionMap[position].Enabled)
            {
               return position;
            }
         }

         // Reached when no position is enabled, including an empty map.
         throw new InvalidOperationException("Adjustment has no Enabled Positions. This shouldn't happen.");
      }
   }
}
