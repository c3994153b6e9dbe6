using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.TeldeLia.Parameters.Transformations
{
  /// <summary>
  /// Extensions for <see cref="IMdaParameterMapProvider"/>.
  /// </summary>
  public static class MdaParameterMapProviderExtensions
  {
    /// <summary>
    /// Creates the map of unsafe parameter names to the <see cref="MdaParameterEntity"/> objects.
    /// </summary>
    /// <param name="provider">The <see cref="IMdaParameterMapProvider"/>.</param>
    /// <param name="parameters">The <see cref="MdaParameterEntity"/> objects.</param>
    /// <returns>The unsafe name map.</returns>
    public static IDictionary<string, MdaParameterEntity> CreateLegacyToLatestNameMap(
      this IMdaParameterMapProvider provider, IEnumerable<MdaParameterEntity> parameters)
    {
      // The input is enumerated once here, and its count gives the dictionary size up front.
      var parameterCollection = parameters.AsCollection();
      // Lookups ignore case, so legacy names that differ only in case collide.
      var dictionary = new Dictionary<string, MdaParameterEntity>(parameterCollection.Count,
        System.StringComparer.OrdinalIgnoreCase);
      foreach (MdaParameterEntity parameter in parameterCollection)
      {
        if (parameter.CollectionElementCount > 1)
        {
          // Collection parameters get one key per element, the legacy name followed by the index.
          // For example, three elements one-indexed give Name1, Name2 and Name3.
          int offset = parameter.IsCollectionElementNameOneIndexed ? 1 : 0;
          int elementCountPlus = parameter.CollectionElementCount + offset;
          for (int i = offset; i < elementCountPlus; i++)
          {
            // Add throws on a duplicate element key, but a scalar parameter below overwrites
            // silently; which parameter wins therefore depends on input order.
            dictionary.Add(System.FormattableString.Invariant($"{parameter.Legacy}{i}"), parameter);
          }
        }
        else
        {
          dictionary[parameter.Legacy] = parameter;
        }
      }

      return dictionary;
    }
  }
}
