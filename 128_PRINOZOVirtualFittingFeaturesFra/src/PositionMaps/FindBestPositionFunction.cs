using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Text;

namespace PRINOZO.VirtualFitting.Features.Framework.PositionMaps
{
   /// <summary>
   /// The <see cref="FindBestPositionFunction{TPosition}"/> function. Hopefully, someday this will be expressed in C# as a strongly-typed kind-of-a function.
   /// </summary>
   public class FindBestPositionFunction<TPosition>
   {
      private readonly BestPositionStringMatchingOption _stringMatchingOption;
      private readonly BestPositionEnabledItemFilteringOption _enabledItemFilteringOption;
      private ImmutableHashSet<int> _parameterValueFilter;
      private ImmutableDictionary<int, Func<object,object>> _inputParameterValueSelectorMap;
      private ImmutableDictionary<int, Func<object,object>> _candidateParameterValueSelectorMap;

      /// <summary>
      /// Initializes a new instance of the <see cref="FindBestPositionFunction{TPosition}" /> class.
      /// </summary>
      /// <param name="stringMatchingOption">The string matching option <see cref="BestPositionStringMatchingOption" />.</param>
      /// <param name="enabledItemFilteringOption">The enabled item filtering option <see cref="BestPositionEnabledItemFilteringOption" />.</param>
      /// <param name="parameterValueFilter">The parameter value filter (these are the parameter indexes that will be used for comparison purposes).</param>
      /// <param name="inputParameterValueSelectorMap">The input parameter value selector map.</param>
      /// <param name="candidateParameterValueSelectorMap">The candidate parameter value selector map.</param>
      internal FindBestPositionFunction (BestPositionStringMatchingOption stringMatchingOption,
                                         BestPositionEnabledItemFilteringOption enabledItemFilteringOption,
                                         ImmutableHashSet<int> parameterValueFilter,
                                         ImmutableDictionary<int,Func<object,object>> inputParameterValueSelectorMap,
                                         ImmutableDictionary<int,Func<object,object>> candidateParameterValueSelectorMap)
      {
         _stringMatchingOption = stringMatchingOption;
         _enabledItemFilteringOption = enabledItemFilteringOption;
         _parameterValueFilter = parameterValueFilter;
         _inputParameterValueSelectorMap = inputParameterValueSelectorMap;
         _candidateParameterValueSelectorMap = candidateParameterValueSelectorMap;
      }

      /// <summary>
      /// Finds the "best" position based on parameter values according to the function options.
      /// </summary>
      /// <param name="positionMap">The position map.</param>
      /// <param name="incomingParameterValues">The incoming parameter values.</param>
      /// <returns>The "best" position.</returns>
      /// <exception cref="ArgumentNullException"></exception>
      /// <exception cref="System.InvalidOperationException">
      /// The position map contains no positions. - or - Must have the same number of elements as the number of parameters associated with this position map
      /// or
      /// No enabled positions are available in the position map.
      /// or
      /// Cannot find a position in the position map which matches the string parameter values:  + stringValues.ToString()
      /// </exception>
      public TPosition FindBestPosition (IPositionMap<TPosition> positionMap,
                                         IEnumerable<object> incomingParameterValues)
      {
         incomingParameterValues.ThrowIfNull(nameof(incomingParameterValues));

         // Checked before the count check, so an empty map is reported as an empty map even when
         // the incoming value count is also wrong.
         if (positionMap.OrderedPositions.Count == 0)
         {
            throw new System.InvalidOperationException("The position map contains no positions.");
         }

         // we'll need an enumerated list of these values for some logic.
         IReadOnlyList<object> incomingParameterValuesAsList = incomingParameterValues.AsReadOnlyList();

         // make sure that there is one candidate incoming parameter value for each parameter defined in the position map.
         if (incomingParameterValuesAsList.Count != positionMap.NumberOfValuesPerItem)
         {
            // Every later step indexes incoming and candidate values by the same position, so a
            // count mismatch would misalign parameters rather than fail clearly.
            throw new System.ArgumentException("Must have the same number of elements as the number of parameters associated with this position map",
                                               paramName: nameof(incomingParameterValues));
         }

         // this is some complicated logic. process the candidate parameter values according to the list of candidate parameter transformations before
         // trying to find the best position. This is effectively some kind of pre-filter operation which is required to support output parameters which
         // play by different rules when it comes to string parameters. Instead of just working with string parameter values, we need other semi-specialized
         // ways to pre-filter using transformation like json string to atom, atom collection to string collection, etc. Just so that string-based
         // comparison can occur.
         IReadOnlyList<object> processedIncomingParameterValuesAsList = incomingParameterValuesAsList
            .Select((value, index) => (_inputParameterValueSelectorMap?.TryGetValue(index, out var selectorFunc) ?? false) ? selectorFunc(value) : value)
            .ToList();

         // if the user hasn't overridden the default parameter value filter, then we'll just create a filter which creates a range across all parameters.
         var parameterValueFilter = _parameterValueFilter.Any() ? _parameterValueFilter : Enumerable.Range(0, positionMap.NumberOfValuesPerItem).ToImmutableHashSet();

         // we're going to use a collection index filter method across all of the collections of parameter values we're dealing with. So lets create
         // one specifically for the incoming parameter values. This will allow us to enumerate differently when we iterate across the parameter values.
         CollectionIndexFilter<object> incomingParameterValuesFilter = new CollectionIndexFilter<object>(parameterValueFilter, processedIncomingParameterValuesAsList);

         // now begin the preparations for this function
         Dictionary<TPosition,CollectionIndexFilter<object>> positionItemCandidates = positionMap.OrderedPositions
            .ToDictionary(pos => pos, pos => new CollectionIndexFilter<object>(parameterValueFilter, positionMap[pos].ParameterValues
               .Select((value, index) => (_candidateParameterValueSelectorMap?.TryGetValue(index, out var selectorFunc) ?? false) ? selectorFunc(value) : value)
               .ToList()));

         // filter by enabled position flag
         if (_enabledItemFilteringOption == BestPositionEnabledItemFilteringOption.EnabledPositionsOnly)
         {
            // Removing by key while iterating is delegated to the extension; the dictionary keeps
            // only enabled positions from here on.
            positionItemCandidates.RemoveWhereByKey(position => !positionMap[position].Enabled);

            // Only this option can empty the set here; the empty map was already rejected above,
            // so this message means every position was disabled.
            if (!positionItemCandidates.Any())
            {
               throw new System.InvalidOperationException("No enabled positions are available in the position map.");
            }
         }

         // first perform a candidate filter to extract out string parameters from the collection. We use the incoming string parameter values to check for exact matches on the remaining items.
         CollectionIndexFilter<object> incomingStringParameterValues = incomingParameterValuesFilter.FilterFurtherByPredicate(a => a is string);
         CollectionIndexFilter<object> incomingStringCollectionParameterValues = incomingParameterValuesFilter.FilterFurtherByPredicate(a => a is IList<string>);

         // String values win over string-collection values: when any plain string parameter is
         // present, collection parameters are not used for filtering at all.
         if (_stringMatchingOption == BestPositionStringMatchingOption.MatchingStringParameterValuesOnly)
         {
            if (incomingStringParameterValues.Any())
            {
               // now, back to the string values. Remove any position item which doesn't have perfect matches for the string parameter values.
               positionItemCandidates.RemoveWhere((position, candidateParameterValues) =>
               {
                  // The candidate filter reuses the incoming string indices, so a candidate is
                  // compared only at the columns where the input holds a string, whatever type the
                  // candidate holds there.
                  return !ParameterDifferenceHelper.DoStringParametersMatch(incomingStringParameterValues,
                     new CollectionIndexFilter<object>(incomingStringParameterValues.Indices, candidateParameterValues.UnfilteredCollection));
               });

               // Throws only when the filter removed every candidate; any survivor continues to
               // numeric matching.
               ThrowDueToNoMatchingPositions(incomingParameterValuesAsList, positionItemCandidates);
            }
            else if (incomingStringCollectionParameterValues.Any())
            {
               // now, back to the string values. Remove any position item which doesn't have perfect matches for the string parameter values.
               positionItemCandidates.RemoveWhere((position, candidateParameterValues) =>
               {
                  return !ParameterDifferenceHelper.DoStringCollectionParametersMatch(incomingStringCollectionParameterValues,
                     new CollectionIndexFilter<object>(incomingStringCollectionParameterValues.Indices, candidateParameterValues.UnfilteredCollection));
               });

               ThrowDueToNoMatchingPositions(incomingParameterValuesAsList, positionItemCandidates);
            }
         }

         // if we get this far, then this means we have either picked either a set of position map items which have a string value match or a set of position map items which
         // have no matching string values. The later will then be selected based upon matching atomic value collections.

         // if there is a single remaining item, this is obviously the best position for this value. That was easy.
         if (positionItemCandidates.Count == 1)
         {
            // With one survivor no numeric comparison is made, so that position is returned even
            // if its numeric values are far from the input.
            return positionItemCandidates.Keys.First();
         }

         // next, filter for the intersection of both the incoming atomic parameter values and the candidate filter (so that we don't pick up extra atoms from string parameters).
         CollectionIndexFilter<object> incomingNonStringParameterValues = incomingStringParameterValues
            .UnionWith(incomingStringCollectionParameterValues)
            .Invert()
            .IntersectWith(incomingParameterValuesFilter);

         // Each candidate is cut down to the same non-string indices as the input, so the zip in
         // GetClosestPosition pairs column with column, for example input indices {0,2} against
         // candidate indices {0,2}.
         IReadOnlyDictionary<TPosition,IReadOnlyList<object>> anonymousPositionItemCandidates = positionItemCandidates.ToDictionary(kvp => kvp.Key, kvp => new CollectionIndexFilter<object>(incomingNonStringParameterValues.Indices, kvp.Value.UnfilteredCollection).AsReadOnlyList());

         // now, we re-point from the filtered collections (where we've filtered OUT any strings) to the non-filtered collections where the string indexes
         // shouldn't be together and we rely upon closest matching of the atomic values as a comparison metric, comparing against the original unaltered parameter values.
         return ParameterDifferenceHelper.GetClosestPosition(incomingNonStringParameterValues.ToList(), anonymousPositionItemCandidates);
      }

      /// <summary>
      /// Takes a non-generic ICollection so it can read the candidate dictionary's count without
      /// the position type.
      /// </summary>
      private static void ThrowDueToNoMatchingPositions(IReadOnlyList<object> parameterValuesAsList,
                                                        System.Collections.ICollection positionItemCandidates)
      {
         if (positionItemCandidates.Count == 0)
         {
            var stringValues = new StringBuilder();

            foreach (var value in parameterValuesAsList)
            {
               // With a single value the separator is skipped, so the message holds that value
               // inline.
               if (parameterValuesAsList.Count > 1)
               {
                  stringValues.Append("\r\n\t");
               }

               if (value is string stringValue)
               {
                  stringValues.Append(stringValue);
               }

               // Only List<string> is printed here, while filtering accepts any IList<string>;
               // other collection types add nothing to the message.
               if (value is List<string> stringListValue)
               {
                  stringValues.Append("[");
                  stringValues.Append(string.Join(",", stringListValue));
                  stringValues.Append("]");
               }
            }

            throw new System.InvalidOperationException("Cannot find a position in the position map which matches the string parameter values: " + stringValues.ToString());
         }
      }
   }
}
