using System;
using System.Collections.Generic;
using System.Linq;

using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.Framework.PositionMaps
{
   /// <summary>
   /// A host of extension functions for position map.
   /// </summary>
   public static class PositionMapExtensions
   {
      /// <summary>
      /// Returns an enumerable which contains the ordered sequence of position/position item tuples from a position map.
      /// </summary>
      /// <typeparam name="TPosition">The position type.</typeparam>
      /// <param name="positionMap">The position map.</param>
      /// <returns>The ordered sequence of position/position item tuples.</returns>
      public static IEnumerable<KeyValuePair<TPosition,IPositionItem>> ToOrderedEnumerable<TPosition>(this IPositionMap<TPosition> positionMap)
      {
         positionMap.ThrowIfNull(nameof(positionMap));
         
         return positionMap.OrderedPositions.Select(position => new KeyValuePair<TPosition,IPositionItem>(position, positionMap[position]));
      }
      
      /// <summary>
      /// Gets a parameter ("column" in the table) index inside of all of the position map items based on the parameter identifier where we only match on the parameter's name.
      /// </summary>
      /// <typeparam name="TPosition">The position type.</typeparam>
      /// <param name="positionMap">The position map.</param>
      /// <param name="parameterIdentifier">The parameter identifier with which to match.</param>
      /// <returns>The parameter index/column index, or <c>-1</c> if not found.</returns>
      public static int GetParameterIndex<TPosition>(this IPositionMap<TPosition> positionMap,
                                                     ParameterIdentifier parameterIdentifier)
      {
         // Only the name is matched; the identifier's context is ignored.
         return GetParameterIndex(positionMap, parameterIdentifier.Name);
      }

      /// <summary>
      /// Gets a parameter ("column" in the table) index inside of all of the position map items based on the parameter name where we only match on the parameter's name.
      /// </summary>
      /// <typeparam name="TPosition">The position type.</typeparam>
      /// <param name="positionMap">The position map.</param>
      /// <param name="parameterName">The name of the parameter with which to match.</param>
      /// <returns>The parameter index/column index, or <c>-1</c> if not found.</returns>
      public static int GetParameterIndex<TPosition>(this IPositionMap<TPosition> positionMap,
                                                     string parameterName)
      {
         for (int i = 0; i < positionMap.ParameterIdentifiers.Count; i++)
         {
            // The first match wins; names differing only in case count as the same column.
            if (positionMap.ParameterIdentifiers[i].Name.Equals(parameterName, StringComparison.OrdinalIgnoreCase))
            {
               return i;
            }
         }

         return -1;
      }

      public static int GetParameterIndex<TPosition>(this IPositionMap<TPosition> positionMap,
                                                     string parameterName,
                                                     string contextName)
      {
         for (int i = 0; i < positionMap.ParameterIdentifiers.Count; i++)
         {
            // Both context and name must match ignoring case; the first such column wins.
            if (positionMap.ParameterIdentifiers[i].Context.Equals(contextName, StringComparison.OrdinalIgnoreCase))
            {
               if (positionMap.ParameterIdentifiers[i].Name.Equals(parameterName, StringComparison.OrdinalIgnoreCase))
               {
                  return i;
               }
            }
         }

         return -1;
      }

      public static int GetParameterIndexBasedOnPartialParameterName<TPosition>(this IPositionMap<TPosition> positionMap,
                                                     string partialParameterName)
      {
         for (int i = 0; i < positionMap.ParameterIdentifiers.Count; i++)
         {
            // Substring match: the first column whose name contains the text is returned, so a
            // short fragment can hit an earlier, unintended column.
            if (positionMap.ParameterIdentifiers[i].Name.Contains(partialParameterName, StringComparison.OrdinalIgnoreCase))
            {
               return i;
            }
         }

         return -1;
      }
   }
}
