using System.Collections.Generic;

namespace PRINOZO.Common.Parameters.LogicalModel.Entity
{
    /// <summary>
    /// A group of parameters of a context, read and written as one unit; parameters keyed by id.
    /// </summary>
    public interface ILogicalParameterGroup : ILogicalParameterEntityInstance
    {
        bool Cacheable { get; }

        int Major { get; }

        int Minor { get; }

        LogicalParameterGroupDirection Direction { get; }

        IReadOnlyDictionary<ushort, ILogicalParameter> Parameters { get; }
    }
}
