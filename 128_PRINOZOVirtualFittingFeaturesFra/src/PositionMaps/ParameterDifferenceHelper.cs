using System;
using System.Globalization;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using PRINOZO.Common.Extensions.System;

namespace PRINOZO.VirtualFitting.Features.Framework.PositionMaps
{
   /// <summary>
   /// Various utilities for comparing parameter values and situations which need special care while comparing parameter values.
   /// </summary>
   public static class ParameterDifferenceHelper
   {
      /// <summary>
      /// Gets the closest position in the candidate sets of parameters given the same number of requested parameter values.
      /// </summary>
      /// <typeparam name="TPosition">The position type.</typeparam>
      /// <param name="incomingParameterValues">The incoming parameter values.</param>
      /// <param name="candidateSetsOfParameterValues">The candidate sets of parameter values.</param>
      /// <returns>The closest position.</returns>
      /// <exception cref="ArgumentNullException"></exception>
      public static TPosition GetClosestPosition<TPosition> (IReadOnlyList<object> incomingParameterValues,
                                                             IReadOnlyDictionary<TPosition,IReadOnlyList<object>> candidateSetsOfParameterValues)
      {
         // With no candidates the default position is returned, not an exception.
         TPosition closestPosition = default;
         double leastDifference = Double.MaxValue;

         foreach (var kvp in candidateSetsOfParameterValues)
         {
            // The score is the sum of absolute differences, for example input (1, 5) against (2,
            // 3) scores 1 + 2 = 3. Zip stops at the shorter list.
            double parameterValueDifference = incomingParameterValues.Zip(kvp.Value, CalculateParameterValueDifference).Sum();

            // Strict less-than keeps the first candidate in dictionary enumeration order when
            // differences tie.
            if (parameterValueDifference < leastDifference)
            {
               leastDifference = parameterValueDifference;
               closestPosition = kvp.Key;
            }
         }

         return closestPosition;
      }

      /// <summary>
      /// Calculates the "difference" between two parameter values where parameter values are IConvertible or some kind of collection of IConvertible values.
      /// </summary>
      /// <param name="a">The first parameter value.</param>
      /// <param name="b">The second parameter value.</param>
      /// <returns>The absolute difference between <paramref name="a"/> and <paramref name="b"/>.</returns>
      public static double CalculateParameterValueDifference(object a, object b)
      {
         if (a is IConvertible aConvertible)
         {
            if (!(b is IConvertible bConvertible))
            {
               throw new InvalidOperationException("Cannot compare parameter value of IConvertible type " + a.GetType()?.ToString() + " to type " + b.GetType()?.ToString());
            }

            // Strings contribute nothing to the distance, so they never affect which position is
            // closest.
            if (aConvertible is string)
            {
               return 0.0;
            }

            return CompareValues(aConvertible, bConvertible);
         }
         else if (a is IEnumerable colleciton1 && b is IEnumerable collection2)
         {
            // Every element must be IConvertible or the cast throws; two collections of equal
            // nonzero length are summed element by element.
            var enumerable1 = colleciton1.Cast<IConvertible>().ToArray();
            var enumerable2 = collection2.Cast<IConvertible>().ToArray();

            if (enumerable1.Length == 0 || enumerable2.Length == 0 || enumerable1.Length != enumerable2.Length)
            {
               throw new InvalidOperationException("Cannot compare multi-element parameter values. The two collections have invalid lengths: " + enumerable1.Length.ToString() + ", " + enumerable2.Length.ToString());
            }

            return enumerable1.Zip(enumerable2, (x, y) => x is string ? 0.0 : CompareValues(x, y)).Sum();
         }

         throw new InvalidOperationException("Cannot compare parameter value of type " + a.GetType()?.ToString() + " to type " + b.GetType()?.ToString());
      }

      private static double CompareValues(IConvertible value1, IConvertible value2)
      {
         // A null on either side counts as no difference rather than failing.
         if (value1 == null || value2 == null)
         {
            return 0;
         }

         // Values are converted with the invariant culture so numeric text parses the same on
         // every machine.
         return Math.Abs(value1.ToDouble(CultureInfo.InvariantCulture) - value2.ToDouble(CultureInfo.InvariantCulture));
      }

      /// <summary>
      /// Determines whether or not the incoming parameter values are a match of candidate string parameter values. Useful when filtering position sets for output where string "matching" is desired/required.
      /// </summary>
      /// <param name="incomingStringParameterValues">The incoming string parameter values.</param>
      /// <param name="candidateStringParameterValues">The candidate string parameter values (the parameter values in a position item from the set of positions.).</param>
      /// <returns>True or false indicating whether or not the incoming parameter values are a match of candidate string parameter values.</returns>
      /// <exception cref="ArgumentNullException"></exception>
      /// <exception cref="System.InvalidOperationException">Cannot compare string parameter value lists of differing lengths.</exception>
      public static bool DoStringParametersMatch(IEnumerable<object> incomingStringParameterValues,
                                                 IEnumerable<object> candidateStringParameterValues)
      {
         string[] incomingValues = incomingStringParameterValues.Cast<string>().ToArray();
         IReadOnlyList<string> candidateValues = candidateStringParameterValues.Cast<string>().ToArray();

         if (incomingValues.Length != candidateValues.Count)
         {
            throw new InvalidOperationException("Cannot compare string parameter value lists of differing lengths.");
         }

         // Case is ignored when comparing string values.
         return incomingValues.Zip(candidateValues, (paramValue, posValue) => paramValue.Equals(posValue, StringComparison.OrdinalIgnoreCase))
                              .All(x => x);
      }

      /// <summary>
      /// Determines whether or not the incoming parameter values are a match of candidate string parameter values. Useful when filtering position sets for output where string "matching" is desired/required.
      /// </summary>
      /// <param name="incomingStringCollectionParameterValues">The incoming string collection parameter values.</param>
      /// <param name="candidateStringCollectionParameterValues">The candidate string collection parameter values (the parameter values in a position item from the set of positions.).</param>
      /// <returns>True or false indicating whether or not the incoming parameter values are a match of candidate string parameter values.</returns>
      /// <exception cref="ArgumentNullException"></exception>
      public static bool DoStringCollectionParametersMatch(IEnumerable<object> incomingStringCollectionParameterValues,
                                                           IEnumerable<object> candidateStringCollectionParameterValues)
      {
         IReadOnlyList<IList<string>> incomingCollectionOfStringCollections = CastToStringCollectionCollection(incomingStringCollectionParameterValues);
         IReadOnlyList<IList<string>> candidateCollectionOfStringCollections = CastToStringCollectionCollection(candidateStringCollectionParameterValues);

         if (incomingCollectionOfStringCollections.Count != candidateCollectionOfStringCollections.Count)
         {
            throw new InvalidOperationException("Cannot compare string collection parameter value lists of differing lengths.");
         }

         return incomingCollectionOfStringCollections.Zip(candidateCollectionOfStringCollections, CompareStringCollections)
                                                     .All(x => x);
      }

      private static bool CompareStringCollections(IList<string> a, IList<string> b)
      {
         if (a.Count != b.Count)
         {
            throw new InvalidOperationException($"Cannot compare multi-element parameter values. The two collections have invalid lengths: {a.Count}, {b.Count}");
         }

         // Only indices where both collections hold a real value are compared; blank or "?"
         // entries act as wildcards, so ["a","?"] matches ["A","b"].
         var intersectedIndices = EnumerableExtensions.IndexesWhere(a, x => !string.IsNullOrWhiteSpace(x) && x!= "?").Intersect(EnumerableExtensions.IndexesWhere(b, x => !string.IsNullOrWhiteSpace(x) && x!= "?"));

         var concatenatedStringKey = string.Join("_", intersectedIndices.Select(x => a[x]));
         var otherConcatenatedStringKey = string.Join("_", intersectedIndices.Select(x => b[x]));

         // Joining with "_" compares the kept values as one key, ignoring case.
         return concatenatedStringKey.Equals(otherConcatenatedStringKey, StringComparison.OrdinalIgnoreCase);
      }

      /// <summary>
      /// Casts each value to a collection of strings.
      /// </summary>
      /// <param name="values">The values.</param>
      private static IReadOnlyList<IList<string>> CastToStringCollectionCollection(IEnumerable<object> values)
      {
         return values.Select(value =>
                              {
                                 switch (value)
                                 {
                                    case IList<string> stringCollection:
                                       return stringCollection;
                                    // An object list is cast element by element, so a non-string
                                    // element throws.
                                    case IList<object> objectCollection:
                                       return objectCollection.Cast<string>().ToList();
                                    default:
                                       throw new InvalidOperationException("Cannot compare string collection parameter value of type " + value.GetType()?.ToString());
                                 }
                              })
                      .ToArray();
      }
   }
}
