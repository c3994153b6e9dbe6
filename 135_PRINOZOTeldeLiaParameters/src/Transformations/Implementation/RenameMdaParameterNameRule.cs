/*
 * Rewrites the parameters of the listed MDA memory blocks to their latest fully qualified names
 * from `context.MdaParameterMap`, and passes other blocks through unchanged. `IsApplicableTo`
 * needs a non-empty map and at least one listed block in `Memories`. `Transform` builds a new
 * per-block dictionary through `SetOrUpdateParameterValue`, which stores scalars directly. For a
 * collection parameter it parses the trailing element index from the legacy name and dispatches on
 * the parameter type to a generic helper that fills one list slot. Any parameter in an MDA block
 * that has no map entry aborts with `InvalidOperationException`.
 */
#region Imports

using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

#endregion

namespace PRINOZO.TeldeLia.Parameters.Transformations.Implementation
{
  /// <summary>
  /// This change is to appease the Windows Clipboard and Excel which both use the
  /// semicolon (;) as a separator character.  We need the mdaExcel sheet to now
  /// be semicolon delimited and still be saved as a CSV file - this change does
  /// that by replacing the legacy names with their compliant semicolon separated
  /// names on the Parameter Transformation Rule that we pass to the Common
  /// translator.
  /// </summary>
  public class RenameMdaParameterNameRule : ILogicalParameterTransformRule
  {
    /// <summary>
    /// Block names are matched by exact, case-sensitive string equality against memory keys.
    /// </summary>
    public static readonly IReadOnlyList<string> ManufacturerDataAreaMemoryBlocks =
      new[] {
        "RAM_MDA_UserArea_A",
        "RAM_MDA_UserArea_B",
        "EEPROM_MDA_UserArea_A",
        "EEPROM_MDA_UserArea_B",
        "RAM_EngineeringIdentity",
        "EEPROM_EngineeringIdentity"
      };

    #region Properties

    public LogicalTransformationPhase Phase { get; }

    /// <summary>
    /// Matches the shortest prefix followed by trailing digits, so "Gain12" gives index "12" and
    /// "Gain" does not match.
    /// </summary>
    private static Regex ParameterIndexRegex => _parameterIndexRegex ?? (_parameterIndexRegex = new Regex(@"(?<paramName>.*?)(?<index>\d+)$"));

    #endregion

    #region Interface Implementations

    public bool IsApplicableTo(ParameterTransformationContext context)
    {
      // With an empty map the rule is skipped, even when MDA blocks are present.
      if (!context.MdaParameterMap.Any())
      {
        return false;
      }

      return context.Memories.Any(m => ManufacturerDataAreaMemoryBlocks.Contains(m.Key));
    }

    public void Transform(ParameterTransformationContext context)
    {
      var parameters = new Dictionary<string, IEnumerable<KeyValuePair<string, object>>>(context.Memories.Count);
      foreach (var memory in context.Memories)
      {
        var mdaBlockName = memory.Key;
        if (!ManufacturerDataAreaMemoryBlocks.Contains(mdaBlockName))
        {
          parameters.Add(mdaBlockName, memory.Value);
          continue;
        }

        // Manufacturer Data Area memory blocks should only contain Parameters that exist only in the mda.xlsx file.
        // Update the parameter names to their latest values and account for any parameter name changes.
        var parameterValues = memory.Value.AsCollection();
        // Keyed by `ParameterKey`, so several legacy entries with the same latest name merge into
        // one value or one list.
        var currentValues = new Dictionary<ParameterKey, object>(parameterValues.Count);

        // Populate the parameter names of the MDA values by their latest names.
        foreach (var parameter in parameterValues)
        {
          // Throwing here leaves `context.Memories` untouched, because it is only reassigned after
          // every block succeeds.
          if (!context.MdaParameterMap.ContainsKey(parameter.Key))
          {
            var blocksJoined = string.Join(", ", ManufacturerDataAreaMemoryBlocks);
            throw new InvalidOperationException(FormattableString.Invariant($"Parameters in the MDA blocks ({blocksJoined}) should all be in the {PRINOZO.Common.DataAccess.DataUnits.MdaParameterMapDataUnitDefinition.Common.Name} file."));
          }

          SetOrUpdateParameterValue(currentValues, parameter.Key, mdaBlockName, context.MdaParameterMap[parameter.Key], parameter.Value);
        }

        // The result is materialized, and each output name comes from the key's `Name`.
        parameters.Add(mdaBlockName, currentValues.Select(x => new KeyValuePair<string, object>(x.Key.Name, x.Value)).ToList());
      }

      context.Memories = parameters;
    }

    #endregion

    #region Methods

    public static void SetOrUpdateParameterValue(
      IDictionary<ParameterKey, object> valuesCollection,
      string legacyParameterName,
      string memoryBlock,
      MdaParameterEntity parameterEntity,
      object value)
    {
      var parameterKey = new ParameterKey(string.Empty, memoryBlock, parameterEntity.FullyQualifiedLatestParameterName);

      var collectionSize = parameterEntity.CollectionElementCount;
      // A `CollectionElementCount` of 0 or 1 is handled as a scalar, where a later value
      // overwrites an earlier one.
      var isCollectionParam = collectionSize > 1;
      if (isCollectionParam)
      {
        var indexMatch = ParameterIndexRegex.Match(legacyParameterName);
        if (!indexMatch.Success)
        {
          throw new InvalidOperationException(FormattableString.Invariant($"The parameter {legacyParameterName} is expected to have an element index as its suffix."));
        }

        // The index is used as a zero-based list position. With count 4, "Flag3" fills the last
        // slot and "Flag4" makes the list indexer throw `ArgumentOutOfRangeException`; too many
        // digits make `Convert.ToInt32` throw `OverflowException`.
        var index = Convert.ToInt32(indexMatch.Groups["index"].Value, CultureInfo.InvariantCulture);

        SetValuesForCollectionParam(valuesCollection, parameterKey, index, value, parameterEntity.ParameterType, collectionSize);
      }
      else
      {
        valuesCollection[parameterKey] = value;
      }
    }

    private static void SetValuesForCollectionParam(
      IDictionary<ParameterKey, object> values,
      ParameterKey parameterKey,
      int index,
      object value,
      MdaParameterType type,
      int collectionSize)
    {
      // Only `UnsignedInt`, `UnsignedLong` and `Boolean` are supported, and any other type throws.
      switch (type)
      {
        case MdaParameterType.UnsignedInt:
          SetValuesForCollectionParam<uint>(values, parameterKey, index, value, collectionSize);
          break;
        case MdaParameterType.UnsignedLong:
          SetValuesForCollectionParam<ulong>(values, parameterKey, index, value, collectionSize);
          break;
        case MdaParameterType.Boolean:
          SetValuesForCollectionParam<bool>(values, parameterKey, index, value, collectionSize);
          break;
        default:
          throw new InvalidOperationException(FormattableString.Invariant($"There was no {nameof(SetValuesForCollectionParam)} method call defined for the {nameof(MdaParameterType)}: {type}."));
      }
    }

    /// <summary>
    /// The first element seen creates the list and later elements fill their slots; slots never
    /// supplied keep `default(T)`. Count 3 with "Val1"=5 gives [0,5,0], and then "Val0"=7 gives
    /// [7,5,0]. `(T)value` unboxes, so the value must be boxed as exactly `T`.
    /// </summary>
    private static void SetValuesForCollectionParam<T>(IDictionary<ParameterKey, object> values, ParameterKey parameterKey, int index, object value, int collectionSize)
    {
      List<T> collection;

      if (values.ContainsKey(parameterKey))
      {
        collection = (List<T>)values[parameterKey];
        collection[index] = (T)value;
      }
      else
      {
        // Capacity alone adds no elements, so the loop pads to `collectionSize`; otherwise
        // `collection[index]` would throw.
        collection = new List<T>(collectionSize);

        for (var i = 0; i < collectionSize; i++)
        {
          collection.Add(default);
        }

        collection[index] = (T)value;

        values[parameterKey] = collection;
      }
    }

    #endregion

    #region AutoProperties

    /// <summary>
    /// Cache for `ParameterIndexRegex`, shared by all instances.
    /// </summary>
    private static Regex _parameterIndexRegex;

    #endregion
  }
}
