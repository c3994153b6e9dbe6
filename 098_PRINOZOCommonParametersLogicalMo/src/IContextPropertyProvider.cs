using System.Collections.Generic;

namespace PRINOZO.Common.Parameters.LogicalModel
{
    /// <summary>
    /// The properties of each context of a logical model, by context index.
    /// </summary>
    public interface IContextPropertyProvider
    {
        int ContextCount { get; }

        IContextProperties GetProperties(int contextIndex);

        IReadOnlyList<IContextProperties> GetAllContextProperties();
    }
}
