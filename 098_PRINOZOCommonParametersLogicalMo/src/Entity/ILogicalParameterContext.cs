using System.Collections.Generic;

namespace PRINOZO.Common.Parameters.LogicalModel.Entity
{
    /// <summary>
    /// A context of the logical model with its groups, keyed by id.
    /// </summary>
    public interface ILogicalParameterContext : ILogicalParameterContextMetadata
    {
        IReadOnlyDictionary<ushort, ILogicalParameterGroup> Groups { get; }
    }
}
