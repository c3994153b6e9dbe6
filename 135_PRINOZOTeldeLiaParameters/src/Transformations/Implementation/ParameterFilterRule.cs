/*
 * Drops or renames each parameter of each memory block through the filtering wrapper, then applies
 * the same renaming to the partial parameters. The wrapper is built lazily from the injected
 * `_transformations.Filtering`. `IsApplicableTo` asks the wrapper's `CanBeFiltered` about every
 * parameter and memory pair for the context version. `Transform` replaces `Memories` and then
 * `PartialParameters` with deferred LINQ queries that call the wrapper only when they are
 * enumerated.
 */
#region Imports

using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using System.Collections.Generic;
using System.Linq;
#endregion

namespace PRINOZO.TeldeLia.Parameters.Transformations.Implementation
{
  public class ParameterFilterRule : ILogicalParameterTransformRule
  {
    #region Properties

    /// <summary>
    /// Built on first access and cached in `_entityWrapper`, so `_transformations` must already be
    /// injected by then.
    /// </summary>
    private ParameterFilterEntityWrapper EntityWrapper => _entityWrapper ?? (_entityWrapper = new ParameterFilterEntityWrapper(_transformations.Filtering));

    #endregion

    #region Interface Implementations

    public LogicalTransformationPhase Phase { get; } = LogicalTransformationPhase.Parameter;

    public bool IsApplicableTo(ParameterTransformationContext context)
    {
      // Returns true as soon as any pair passes, and false when `Memories` is empty.
      return context.Memories
        .SelectMany(memory => memory.Value, (memory, parameter) => new { memory, parameter })
          .Where(t => EntityWrapper.CanBeFiltered(context.Version, t.parameter.Key, t.memory.Key))
          .Select(t => t.memory)
        .Any();
    }

    public void Transform(ParameterTransformationContext context)
    {
      var parameters = new Dictionary<string, IEnumerable<KeyValuePair<string, object>>>(context.Memories.Count);

      foreach (var memory in context.Memories)
      {
        // A null name from `GetParameterName` drops the parameter, and any other name replaces the
        // key while the value is kept. For example, A→"X" and B→null turn [A, B] into [("X",
        // valueA)].
        var filteredParams = memory.Value
          .Select(parameter => new { parameter, parameterName = EntityWrapper.GetParameterName(context.Version, parameter.Key, memory.Key) })
          .Where(t => t.parameterName != null)
          .Select(t => new KeyValuePair<string, object>(t.parameterName, t.parameter.Value));

        parameters.Add(memory.Key, filteredParams);
      }

      // `Memories` is replaced here, so it stays renamed even when the partial parameters below
      // are skipped.
      context.Memories = parameters;

      // After the Memories are converted to the new global collection all the associated Partial Parameters that
      // remain to be translated should have their names changed as well to ensure that partial parameters get
      // translated correctly.
      if (context.PartialParameters == null)
      {
        return;
      }

      var updatedPartialParameters = new Dictionary<string, IEnumerable<KeyValuePair<string, IDictionary<int, object>>>>(context.PartialParameters.Count);

      foreach (var partialParameter in context.PartialParameters)
      {
        // Uses the same name lookup keyed by the partial block's key; the index-to-value
        // dictionaries are carried over as they are.
        var filteredParams = partialParameter.Value
          .Select(parameter => new { parameter, parameterName = EntityWrapper.GetParameterName(context.Version, parameter.Key, partialParameter.Key) })
          .Where(t => t.parameterName != null)
          .Select(t => new KeyValuePair<string, IDictionary<int, object>>(t.parameterName, t.parameter.Value));

        updatedPartialParameters.Add(partialParameter.Key, filteredParams);
      }

      context.PartialParameters = updatedPartialParameters;
    }

    #endregion

    #region Methods

    #region AutoProperties

    [NeedsDependency]
    private readonly ParameterTransformationEntity _transformations;

    #endregion

    private ParameterFilterEntityWrapper _entityWrapper;

    #endregion
  }
}
