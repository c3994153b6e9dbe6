using PRINOZO.Common.Extensions.System;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace PRINOZO.VirtualFitting.Features.Framework.PositionMaps
{
   /// <summary>
   /// Used to build a <see cref="FindBestPositionFunction{TPosition}"/> with special settings to change functional behavior of the position map.
   /// </summary>
   public class FindBestPositionFunctionBuilder<TPosition>
   {
      /// <summary>
      /// String matching is on unless turned off; the enabled-item option starts at its enum
      /// default.
      /// </summary>
      private BestPositionStringMatchingOption _stringMatchingOption = BestPositionStringMatchingOption.MatchingStringParameterValuesOnly;
      private BestPositionEnabledItemFilteringOption _enabledItemFilteringOption;
      /// <summary>
      /// An empty set means the function compares every parameter, so adding no indices is not the
      /// same as filtering all out.
      /// </summary>
      private HashSet<int> _parameterIndicesForComparison = new HashSet<int>();
      private Dictionary<int, Func<object,object>> _inputParameterSelector = new Dictionary<int, Func<object,object>>();
      private Dictionary<int, Func<object,object>> _candidateParameterSelector = new Dictionary<int, Func<object,object>>();

      /// <summary>
      /// Sets the string matching option.
      /// </summary>
      /// <param name="stringMatchingOption">The string matching option.</param>
      /// <returns>
      /// A reference to this object for method chaining.
      /// </returns>
      public FindBestPositionFunctionBuilder<TPosition> WithStringMatchingOption(BestPositionStringMatchingOption stringMatchingOption)
      {
         _stringMatchingOption = stringMatchingOption;

         return this;
      }

      /// <summary>
      /// Sets the enabled item filtering option.
      /// </summary>
      /// <param name="enabledItemFilteringOption">The enabled item filtering option.</param>
      /// <returns>
      /// A reference to this object for method chaining.
      /// </returns>
      public FindBestPositionFunctionBuilder<TPosition> WithEnabledItemFilteringOption(BestPositionEnabledItemFilteringOption enabledItemFilteringOption)
      {
         _enabledItemFilteringOption = enabledItemFilteringOption;

         return this;
      }

      /// <summary>
      /// Adds the parameter indexes to the comparison filter. Since parameter iteration proceeds across indexes from zero, additional indexes will not be included unless they are explictly added.
      /// </summary>
      /// <param name="parameterIndexes">The parameter indexes.</param>
      /// <returns>
      /// A reference to this object for method chaining.
      /// </returns>
      public FindBestPositionFunctionBuilder<TPosition> AddParameterIndexComparisonFilter(params int[] parameterIndexes)
      {
         // Duplicate indices collapse in the set, and indices are not checked against the map's
         // parameter count here.
         foreach (var index in parameterIndexes)
         {
            _parameterIndicesForComparison.Add(index);
         }

         return this;
      }

      /// <summary>
      /// Adds a parameter value selector. In theory this is to support certain custom types of functions before comparison.
      /// </summary>
      /// <param name="selector">The selector.</param>
      /// <param name="cardinality">The cardinality.</param>
      /// <param name="applyToParameterIndices">The apply to parameter indices.</param>
      /// <returns>
      /// A reference to this object for method chaining.
      /// </returns>
      /// <exception cref="ArgumentNullException"></exception>
      public FindBestPositionFunctionBuilder<TPosition> AddParameterValueSelector(Func<object,object> selector,
                                                                                  ParameterValueSelectorCardinalityFlags cardinality,
                                                                                  params int[] applyToParameterIndices)
      {
         selector.ThrowIfNull(nameof(selector));

         foreach (var index in applyToParameterIndices)
         {
            // A selector can serve both sides; a later call for the same index and side replaces
            // the earlier selector.
            if (cardinality.HasFlag(ParameterValueSelectorCardinalityFlags.Candidate))
            {
               _candidateParameterSelector[index] = selector;
            }

            if (cardinality.HasFlag(ParameterValueSelectorCardinalityFlags.Input))
            {
               _inputParameterSelector[index] = selector;
            }
         }

         return this;
      }

      /// <summary>
      /// Builds the <see cref="FindBestPositionFunction{TPosition}"/> using the defined behavior configuration options.
      /// </summary>
      /// <returns>
      /// A reference to the <see cref="FindBestPositionFunction{TPosition}"/>.
      /// </returns>
      public FindBestPositionFunction<TPosition> Build()
      {
         // The collections are copied into immutable ones, so later builder calls do not change a
         // function already built.
         return new FindBestPositionFunction<TPosition>(_stringMatchingOption,
                                                        _enabledItemFilteringOption,
                                                        _parameterIndicesForComparison.ToImmutableHashSet(),
                                                        _inputParameterSelector.ToImmutableDictionary(),
                                                        _candidateParameterSelector.ToImmutableDictionary());
      }
   }
}
