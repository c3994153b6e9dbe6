using System;
using System.Collections.Generic;

namespace PRINOZO.Common.ComponentFramework.Utils
{
    /// <summary>
    /// An item that must be processed after the items of the listed types; null means no such
    /// constraint.
    /// </summary>
    public interface ISortableByType
    {
        IReadOnlyList<Type> NeedsToRunAfter { get; }
    }
}
