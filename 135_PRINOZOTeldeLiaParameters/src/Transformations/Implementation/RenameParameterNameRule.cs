/*
 * Replaces firmware-specific parameter names with their global names in every memory block,
 * keeping values, order and names that have no mapping. The lookup map is built lazily from the
 * injected `_transforms.ParameterMap`. `IsApplicableTo` reports whether any parameter name is a
 * map key. `Transform` replaces `Memories` with deferred queries.
 */
#region Imports

using PRINOZO.Common.ComponentFramework;
using System;
using System.Collections.Generic;
using System.Linq;
#endregion

namespace PRINOZO.TeldeLia.Parameters.Transformations.Implementation
{
  /// <summary>
  /// Zenrovio renames parameter names to facilitate semicolon separated
  /// parameter. This rule addresses support for importing firmware to
  /// logic or backwards compatibility.
  /// 
  /// NOTE: This parameter transformation rule has a dependency on
  /// ParameterTransformationEntity in the dependency injection container.
  /// </summary>
  public class RenameParameterNameRule : ILogicalParameterTransformRule
  {
    #region Properties

    /// <summary>
    /// Built on first use, so a duplicate-name error surfaces on the first `IsApplicableTo` or
    /// `Transform` call.
    /// </summary>
    private IDictionary<string, string> ParameterMap => _parameterMap ??
      (_parameterMap = CreateParameterMap(_transforms.ParameterMap));

    public LogicalTransformationPhase Phase { get; }

    #endregion

    #region Interface Implementations

    public bool IsApplicableTo(ParameterTransformationContext context)
    {
      return context.Memories.Values.SelectMany(list => list)
        .Any(kvp => ParameterMap.ContainsKey(kvp.Key));
    }

    public void Transform(ParameterTransformationContext context)
    {
      var parameters = new Dictionary<string, IEnumerable<KeyValuePair<string, object>>>(context.Memories.Count);

      foreach (var memory in context.Memories)
      {
        // Unmapped names pass through unchanged; the query runs only when the block is enumerated.
        var filteredParams = memory.Value
          .Select(parameter => new { parameter, parameterName = ParameterMap.ContainsKey(parameter.Key) ? ParameterMap[parameter.Key] : parameter.Key })
          .Select(b => new KeyValuePair<string, object>(b.parameterName, b.parameter.Value));

        parameters.Add(memory.Key, filteredParams);
      }

      context.Memories = parameters;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Each value in an entity's `FirmwareSpecificNames` becomes a key pointing to that entity's
    /// `GlobalName`. For example, `GlobalName` "G" with names {a:"X", b:"Y"} gives X→G and Y→G. The
    /// capacity is only a starting size.
    /// </summary>
    public static IDictionary<string, string> CreateParameterMap(IList<ParameterTransformationParameterEntity> entities)
    {
      var map = new Dictionary<string, string>(entities.Count);
      foreach (var item in entities)
      {
        foreach (var name in item.FirmwareSpecificNames)
        {
          var key = name.Value;
          // A repeated firmware name throws, even within one entity or when both point to the same
          // global name, and the message shows both targets.
          if (map.ContainsKey(name.Value))
          {
            throw new InvalidOperationException(FormattableString.Invariant($"Duplicate parameter renames:\t{key} --> {item.GlobalName} AND {map[key]}"));
          }

          map.Add(key, item.GlobalName);
        }
      }

      return map;
    }

    #endregion

    #region AutoProperties

    [NeedsDependency]
    private readonly ParameterTransformationEntity _transforms;

    #endregion

    #region Fields

    private IDictionary<string, string> _parameterMap;

    #endregion
  }
}
